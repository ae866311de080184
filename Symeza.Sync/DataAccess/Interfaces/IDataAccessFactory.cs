/*
 * Hands out the data services and the registry handler; only the file sync service is chosen by
 * database name.
 */
namespace Symeza.Sync.DataAccess.Interfaces
{
	public interface IDataAccessFactory
	{
		IProomSyncDataService GetProomSyncDataService();

		ISynchronizerDataService GetSynchronizerDataService();

		IFileSyncDataService GetFileSyncDataService(string databaseName);

		IRegistryHandler GetRegistryHandler();
	}
}
