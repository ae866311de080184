/*
 * Adapts four delegates to ISynchronizer, so a caller can supply notification and message handling
 * without implementing the interface. The constructor rejects only a null notify delegate.
 * ClearErrorState skips a null delegate through ?.Invoke, while NotifyItems, ShowInfo and
 * ShowError invoke theirs directly.
 */
using System;
using System.Collections.Generic;

namespace Symeza.Sync
{
    class ProviderNotify : ISynchronizer
    {
        private Func<INotifyData, bool> _Notify;
        private Func<List<INotifyData>, bool> _NotifyItems;
        private Action<string> _ClearErrorState;
        private Action<bool, string> _ShowMessage;

        internal ProviderNotify(Func<INotifyData, bool> notify, Func<List<INotifyData>, bool> notifyItems, Action<string> clearErrorState, Action<bool, string> showMessage)
        {
            if (notify == null)
            {
                throw new ArgumentNullException(nameof(notify));
            }

            _Notify = notify;
            _ClearErrorState = clearErrorState;
            _ShowMessage = showMessage;
            _NotifyItems = notifyItems;
        }
        bool ISynchronizer.Notify(INotifyData data)
        {
            return _Notify(data);
        }

        /// <summary>
        /// Public rather than an explicit interface member, so it can be called on a ProviderNotify
        /// reference directly.
        /// </summary>
        public bool NotifyItems(List<INotifyData> data)
        {
            return _NotifyItems(data);
        }
        void ISynchronizer.ClearErrorState(string id)
        {
            _ClearErrorState?.Invoke(id);
        }
        /// <summary>
        /// Info and error messages share one delegate. Its bool argument is false here and true in
        /// ShowError.
        /// </summary>
        void ISynchronizer.ShowInfo(string infoMessage)
        {
            _ShowMessage(false, infoMessage);
        }
        void ISynchronizer.ShowError(string errorMessage)
        {
            _ShowMessage(true, errorMessage);
        }
    }

}
