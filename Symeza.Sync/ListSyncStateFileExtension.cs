using System;
using System.Collections.Generic;
using System.Linq;

namespace Symeza.Sync
{
    internal static class ListSyncStateFileExtension
    {

        /// <summary>
        /// Find SyncStateFile by name. 
        /// </summary>
        /// <param name="items">the list of SyncStateFiles.</param>
        /// <param name="name">the name of the file.</param>
        /// <param name="providerIndex">the index of the data provider.</param>
        /// <returns>The SyncStateFile.</returns>
        internal static SyncStateFile GetEntryWithName(this List<SyncStateFile> items, string name, int providerIndex)
        {
            // Names are compared case-insensitively by upper-casing both sides; deleted entries
            // never count as a match.
            name = name.ToUpper();
            return items.FirstOrDefault(p => p.SyncStates[providerIndex].Name.ToUpper() == name && !p.IsDeleted());
        }

        /// <summary>
        /// Retrieves a list SyncStateFiles that needs to be synchronized. 
        /// </summary>
        internal static IEnumerable<SyncStateFile> GetItemsToSynchronize(this List<SyncStateFile> items, int indexProviderSource)
        {
            // deleted items
            if (indexProviderSource == 0)
            {
                // Deletions are only reported on the pass for provider 0, so an entry deleted is
                // listed once rather than once per provider pass.
                foreach (SyncStateFile entry in items.GetDeletedItemsToSynchronize())
                {
                    yield return entry;
                }
            }

            // changed items
            foreach (SyncStateFile entry in items.GetChangeItemsToSynchronize(indexProviderSource))
            {
                yield return entry;
            }
            // new items
            foreach (SyncStateFile entry in items.GetNewItemsToSynchronize(indexProviderSource))
            {
                yield return entry;
            }

        }

        /// <summary>
        /// Yields entries in a settled state that are marked deleted, in list order.
        /// </summary>
        internal static IEnumerable<SyncStateFile> GetDeletedItemsToSynchronize(this List<SyncStateFile> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                SyncStateFile item = items[i];
                if (item.SyncState == SyncState.None && item.IsDeleted())
                { 
                    yield return item; }
            }
        }
        
        /// <summary>
        /// Provider index 0 takes the changes made on provider 1 (to flow into provider 2), as the
        /// new-items pass takes its new entries, and the reverse for index 1. New and deleted
        /// entries are left to their own passes.
        /// </summary>
        internal static IEnumerable<SyncStateFile> GetChangeItemsToSynchronize(this List<SyncStateFile> items, int indexProviderSource)
        {
            var direction = indexProviderSource == 0 ? SynchronizeDirection.Provider1ToProvider2 : SynchronizeDirection.Provider2ToProvider1;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.SyncState == SyncState.None && item.NeedToSynchronize().HasFlag(direction) && !item.IsNew() && !item.IsDeleted())
                { yield return item; }
            }

        }


        internal static IEnumerable<SyncStateFile> GetNewItemsToSynchronize(this List<SyncStateFile> items, int indexProviderSource)
        {
            // An entry is new for this pass when the other provider has no id for it yet, shown by
            // an empty id on that side.
            var indexProviderOther = indexProviderSource == 0 ? 1 : 0;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.SyncState != SyncState.None) 
                    continue;
                if (item.SyncStates[indexProviderOther].Id == string.Empty)
                {
                    yield return item;
                }
            }
        }
    }
}
