using System;
using System.Collections.Generic;
using System.Linq;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync
{
    /// <summary>
    /// The stored items of one account during a refresh: every item a provider reports is taken
    /// out of that provider's set, so what is left at the end is gone on that side.
    /// </summary>
    internal class SyncStateFilesCache
    {
        private readonly Guid _accessInfoId;
        private readonly ISynchronizerDataService _synchronizerDataService;
        private readonly SyncStateFile _Root;
        private readonly Dictionary<string, SyncStateFile>[] _NotSeen = new Dictionary<string, SyncStateFile>[2];

        internal SyncStateFilesCache(Guid accessInfoId, ISynchronizerDataService synchronizerDataService)
        {
            _accessInfoId = accessInfoId;
            _synchronizerDataService = synchronizerDataService;
            var rows = SyncStateFile.Load(accessInfoId, synchronizerDataService).ToList();
            // The root pair (id Guid.Empty) is never reported by a provider.
            _Root = rows.FirstOrDefault(r => r.Id == Guid.Empty);
            for (int i = 0; i < 2; i++)
            {
                _NotSeen[i] = new Dictionary<string, SyncStateFile>();
                foreach (var row in rows.Where(r => r != _Root && !string.IsNullOrEmpty(r.SyncStates[i].Id) && !r.SyncStates[i].IsDeleted()))
                {
                    _NotSeen[i][row.SyncStates[i].Id] = row;
                }
            }
        }

        /// <summary>
        /// The stored item with this id on the provider's side, or null for a new one. An item
        /// already taken (a second notification) or stored after this cache was made is read
        /// from the database.
        /// </summary>
        internal SyncStateFile FindIdAndRemove(int providerIndex, string id)
        {
            SyncStateFile result;
            if (_NotSeen[providerIndex].TryGetValue(id, out result))
            {
                _NotSeen[providerIndex].Remove(id);
                return result;
            }
            return SyncStateFiles.FindId(_accessInfoId, _synchronizerDataService, providerIndex, id);
        }

        /// <summary>
        /// Marks the items the provider did not report as DELETED on its side; an item known only
        /// on that side is removed. rootElementWasDeleted tells that an item directly under the
        /// root is among them.
        /// </summary>
        internal void SaveDeleted(int providerIndex, Guid accessInfoId, out bool rootElementWasDeleted, Action<SyncStateFile> onDeleted)
        {
            var other = providerIndex == 0 ? 1 : 0;
            var rootId = _Root == null ? null : _Root.SyncStates[providerIndex].Id;
            var deleted = _NotSeen[providerIndex].Values.ToList();
            rootElementWasDeleted = deleted.Any(d => d.SyncStates[providerIndex].IdParent == rootId);
            if (deleted.Count == 0)
            {
                return;
            }
            _synchronizerDataService.ExecuteTransaction(connection =>
            {
                _synchronizerDataService.DeleteSyncInformations(deleted.Where(d => string.IsNullOrEmpty(d.SyncStates[other].Id)).Select(d => d.Id).ToList(), accessInfoId, connection);
                foreach (var item in deleted.Where(d => !string.IsNullOrEmpty(d.SyncStates[other].Id)))
                {
                    item.SyncStates[providerIndex].Version = Synchronizer.C_DELETED;
                    _synchronizerDataService.UpdateSyncInformationVersion(item.Id, providerIndex, Synchronizer.C_DELETED, accessInfoId, connection);
                }
            });
            foreach (var item in deleted)
            {
                onDeleted(item);
            }
            _NotSeen[providerIndex].Clear();
        }
    }
}
