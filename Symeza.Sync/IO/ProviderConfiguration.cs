/*
 * Holds the sync folder path as a settable property.
 */
namespace Symeza.Sync.IO {
    public class ProviderConfiguration
    {
        public string SyncFolder
        {
            get;
            set;
        }
    }
}
