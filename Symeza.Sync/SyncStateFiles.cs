using Symeza.Sync.DataAccess.Interfaces;
using System;
using System.Linq;

namespace Symeza.Sync
{
    /// <summary>
    /// SyncStateFile handles the db access to the sync states that are then used
    /// to create a tree instance that is used by the synchronizer to determine the
    /// file system actions that are neededto make sure that both providers are syncronized.
    /// </summary>
    internal class SyncStateFiles
    {
        /// <summary>
        /// Helper for determining if SyncStateFile list has element with the specified Id. 
        /// </summary>
        internal static SyncStateFile FindId(Guid syncSettingId, ISynchronizerDataService synchronizerDataService, int index, String id)
        {
            // The id is quoted into a filter string, so single quotes are doubled to keep it a
            // literal; null becomes an empty id. The column suffix is the provider index plus one,
            // so index 0 reads c_id1.
            return SyncStateFile.Load(syncSettingId, synchronizerDataService, string.Format("c_id{0}='{1}'", index+1, (id ?? string.Empty).Replace("'", "''"))).FirstOrDefault();
        }
    }
}
