using System.Collections.Generic;

namespace Symeza.Sync
{
    /// <summary>
    /// What a provider calls on the synchroniser.
    /// </summary>
    public interface ISynchronizer
    {
        bool Notify(INotifyData data);

        /// <summary>
        /// False when the synchroniser asks the provider to stop.
        /// </summary>
        bool NotifyItems(List<INotifyData> data);

        void ClearErrorState(string id);

        void ShowInfo(string infoMessage);

        void ShowError(string errorMessage);
    }

    /// <summary>
    /// Lets a provider ask the service for a refresh.
    /// </summary>
    public interface ISynchronizerTrigger
    {
        void ForceRefresh(IDataProvider provider);
    }
}
