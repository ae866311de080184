/*
 * Builds the two data providers used by synchronization. Index 0 is a FileProvider named
 * Provider1, built from the data access factory. Index 1 is a SyncProvider named Provider2, built
 * from the IProomSyncDataService. Both are placed into one DataProvidersContainer.
 */
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.IO;
using Symeza.Sync.Proom;

namespace Symeza.Sync
{
    public class ProviderFactory
    {
        private const string NAME_PROVIDER1 = "Provider1";
        private const string NAME_PROVIDER2 = "Provider2";

        public static DataProvidersContainer LoadProviders(SyncSettings syncSettings, IProomSyncDataService proomSyncDataService, IDataAccessFactory dataAccessFactory)
        {
            // The array order sets the provider indexes: FileSyncOperationData pairs provider1
            // with SyncStates[0] and provider2 with SyncStates[1].
            var dataProviders = new IDataProvider[]
            {
                new FileProvider(NAME_PROVIDER1, syncSettings,dataAccessFactory),
                new SyncProvider(NAME_PROVIDER2, syncSettings,proomSyncDataService)
            };

            var dataProvider = new DataProvidersContainer();
            dataProvider.SetProviders(dataProviders);

            return dataProvider;
        }

        /// <summary>
        /// Same as LoadProviders, and also calls Init on both providers in index order.
        /// LoadProviders leaves Init to the caller.
        /// </summary>
        public static DataProvidersContainer LoadProviderWithInit(SyncSettings syncSettings, IProomSyncDataService proomSyncDataService, IDataAccessFactory dataAccessFactory)
        {
            var dataProvider = LoadProviders(syncSettings, proomSyncDataService, dataAccessFactory);

            dataProvider[0].Init();
            dataProvider[1].Init();

            return dataProvider;
        }

    }
}
