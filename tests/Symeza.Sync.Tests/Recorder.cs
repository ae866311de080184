using System.Collections.Generic;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// Stands in the engine's place for a provider under test: keeps what the provider notifies.
    /// </summary>
    internal sealed class Recorder : ISynchronizer
    {
        public readonly List<INotifyData> Items = new List<INotifyData>();

        public bool Notify(INotifyData data) => NotifyItems(new List<INotifyData> { data });

        public bool NotifyItems(List<INotifyData> data)
        {
            Items.AddRange(data);
            return true;
        }

        public void ClearErrorState(string id) { }

        public void ShowInfo(string infoMessage) { }

        public void ShowError(string errorMessage) { }
    }
}
