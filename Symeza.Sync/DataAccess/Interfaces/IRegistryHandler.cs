/*
 * Reads, stores and removes a single root folder path string.
 */
namespace Symeza.Sync.DataAccess.Interfaces
{
	public interface IRegistryHandler
	{
		string GetRootFolder();

		void SetRootFolder(string rootFolder);

		void RemoveRootFolder();
	}
}
