/*
 * Builds each data service with its own new RegistryHandler, so services share no handler
 * instance. The file sync service also takes a database name supplied by the caller.
 */
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.DataAccess
{
    public class DataAccessFactory : IDataAccessFactory
    {
        public IProomSyncDataService GetProomSyncDataService()
        {
            return new ProomSyncDataService(GetRegistryHandler());
        }
        public ISynchronizerDataService GetSynchronizerDataService()
        {
            return new SynchronizerDataService(GetRegistryHandler());
        }

        public IFileSyncDataService GetFileSyncDataService(string databaseName)
        {
            return new FileSyncDataService(databaseName, GetRegistryHandler());
        }

        /// <summary>
        /// Returns a new instance on every call.
        /// </summary>
        public IRegistryHandler GetRegistryHandler()
        {
            return new RegistryHandler();
        }
    }
}
