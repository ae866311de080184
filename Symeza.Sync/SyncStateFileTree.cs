/*
 * Builds two parent/child trees, one per provider index, over one flat list of SyncStateFile
 * entries, placing each entry under the entry whose Id for that provider equals its IdParent, and
 * walks them to pick what the caller must synchronize. GetItemsToSynchronize is lazy: once
 * enumerated it reconciles deletions in one database transaction, prunes top-level entries a
 * provider rejects, then walks provider 0's tree and then provider 1's, folder by folder. During
 * the walk it renames clashing provider-0 entries, adds conflict copies and briefly alters version
 * fields, so the tree changes while the caller consumes each yielded entry.
 */
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.ProSystem.Trace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Symeza.Sync
{
    /// <summary>
    /// SyncStateFileTree handles the repository of sync states that is used by the
    /// synchronizer for determining the synchronization between both providers.
    /// </summary>
    internal class SyncStateFileTree
    {
        private static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Access id given to conflict copies made by CreateAsNew; the deletion pass instead uses
        /// the id passed to GetItemsToSynchronize.
        /// </summary>
        private readonly Guid _accessInfoId;
        /// <summary>
        /// Root entry per provider index; the same SyncStateFile objects sit in both trees, linked
        /// through Children[i] and Parents[i] for index i.
        /// </summary>
        private SyncStateFile[] _Root;

        /// <summary>
        /// Per provider, the entries whose IdParent matched no entry's Id and so hang below no node
        /// of that tree; they are only logged.
        /// </summary>
        private List<SyncStateFile>[] _EntrysNotInTree;

        private DataProvidersContainer _Providers;

        private SynchronizeProcessStatistic _SynchronizeStatistic;

        /// <summary>
        /// The caller's list itself, left whole by tree building because CreateTree works on
        /// copies.
        /// </summary>
        public List<SyncStateFile> _AllEntrys;
        /// <summary>
        /// Set to each provider's root as that provider's walk begins.
        /// </summary>
        private SyncStateFile _CurrentFolderItem;

        /// <summary>
        /// Setup tree for change detection by using entrys and providers.
        /// </summary>
        /// <param name="accessInfoId"></param>
        /// <param name="synchronizeStatistic"></param>
        /// <param name="providers"></param>
        /// <param name="entrys"></param>
        /// <returns></returns>
        internal static SyncStateFileTree Create(Guid accessInfoId, SynchronizeProcessStatistic synchronizeStatistic, DataProvidersContainer providers, List<SyncStateFile> entrys)
        {
            using (var methodTracer = log.GetMethodTracer(entrys.Count))
            {
                var result = new SyncStateFileTree(accessInfoId);
                result._Root = new SyncStateFile[2];
                // Must exist before the CreateTree calls below, which store their leftover entries
                // into it.
                result._EntrysNotInTree = new List<SyncStateFile>[2];
                // Both trees are built from the same list, so one entry can gain children under
                // index 0 and under index 1; each provider supplies its own root id.
                result._Root[0] = result.CreateTree(0, entrys, providers[0].GetRootId());
                result._Root[1] = result.CreateTree(1, entrys, providers[1].GetRootId());
                result._Providers = providers;
                result._SynchronizeStatistic = synchronizeStatistic;
                result._AllEntrys = entrys;

                return result;
            }

        }

        /// <summary>
        /// Private so that instances come only from Create, which fills the remaining fields.
        /// </summary>
        private SyncStateFileTree(Guid accessInfoId)
        {
            _accessInfoId = accessInfoId;
        }

        /// <summary>
        /// Setup and return tree aka root file folder
        /// </summary>
        /// <param name="providerIndex"></param>
        /// <param name="entrys"></param>
        /// <param name="rootid"></param>
        /// <returns></returns>
        private SyncStateFile CreateTree(int providerIndex, List<SyncStateFile> entrys, string rootid)
        {
            // Working copy: removals below must not shrink the caller's list, and the second
            // provider's tree needs the full set again.
            var entrysUse = entrys.ToList();
            // search default data aka root
            SyncStateFile syncStateDefault = FindWithId(providerIndex, entrysUse, rootid);
            // Taken out so it cannot become another entry's child, is not listed twice when the
            // inner CreateTree appends it, and is not reported as outside the tree.
            entrysUse.Remove(syncStateDefault);

            SyncStateFile result = CreateTree(providerIndex, entrysUse, syncStateDefault);

            // Whatever the inner CreateTree did not attach remains, e.g. an entry whose parent Id
            // matches no entry; entries below such an entry were attached to it and are gone from
            // the list.
            _EntrysNotInTree[providerIndex] = entrysUse;
            if (_EntrysNotInTree[providerIndex].Any())
            {
                log.Warn("CreateTree ", providerIndex, "#EntrysnotinTree: ", _EntrysNotInTree[providerIndex].Count());
            }

            return result;
        }

        /// <summary>
        /// Depth-first, parent before descendants, over the index-specific child lists; s itself is
        /// never passed to check, and a false result skips that child's descendants but not its
        /// siblings.
        /// </summary>
        internal void WalkOnTree(SyncStateFile s, Func<SyncStateFile, bool> check, int indexProvider)
        {
            using (log.GetDebugMethodTracer(s, indexProvider))
            {
                foreach (var child in s.Children[indexProvider])
                {
                    if (check(child))
                    {
                        WalkOnTree(child, check, indexProvider);
                    }
                }
            }
        }


        /// <summary>
        /// Links entries by parent Id for one provider: the lookup groups the non-root entries by
        /// IdParent, then every entry, root included, adopts the group keyed by its own Id.
        /// Example: root Id R, A with Id a and parent R, B with parent a; A adopts B, the root
        /// adopts A, and entrys ends empty. Attached entries are removed from entrys, so the
        /// caller's copy ends holding only the unattached ones.
        /// </summary>
        private SyncStateFile CreateTree(int providerindex, List<SyncStateFile> entrys, SyncStateFile rootElement)
        {
            Dictionary<string, IGrouping<string, SyncStateFile>> lookup = entrys.GroupBy(p => p.SyncStates[providerindex].IdParent).ToDictionary(p => p.Key);

            // The loop runs over this snapshot plus the root, so removing found entries from
            // entrys inside the loop does not disturb it.
            List<SyncStateFile> entrys2 = entrys.ToList();
            entrys2.Add(rootElement);
            // create tree by path -> Parest and Childs
            foreach (SyncStateFile se in entrys2)
            {
                var key = Key(providerindex, se);
                IGrouping<string, SyncStateFile> entryPak;
                // An entry with an empty Id for this provider gets no children here.
                if (key != String.Empty)
                {
                    if (lookup.TryGetValue(key, out entryPak))
                    {
                        foreach (SyncStateFile found in entryPak)
                        {
                            se.AddChildren(providerindex, found);
                            entrys.Remove(found);
                        }
                    }
                }
            }

            return rootElement;
        }

        /// <summary>
        /// The node's own Id for the provider; its children are the entries whose IdParent equals
        /// it.
        /// </summary>
        private string Key(int providerindex, SyncStateFile s)
        {
            return s.SyncStates[providerindex].Id;
        }


        /// <summary>
        /// Linear scan returning the first exact, case-sensitive Id match, or null when none
        /// matches.
        /// </summary>
        private SyncStateFile FindWithId(int providerindex, IEnumerable<SyncStateFile> listToSearchOn, string key)
        {
            foreach (var se in listToSearchOn)
            {
                if (se.SyncStates[providerindex].Id == key) return se;
            }

            return null;
        }

        /// <summary>
        /// Iterator: nothing below runs, the deletion pass included, until the caller starts
        /// enumerating, and each later step runs only when the caller asks for the next entry.
        /// </summary>
        internal IEnumerable<SyncStateFile> GetItemsToSynchronize(ISynchronizerDataService synchronizerDataService, Guid accessInfoId)
        {
            using (var tracer = log.GetDebugMethodTracer(synchronizerDataService))
            {
                // Runs first so entries deleted on both sides are detached and entries needing
                // recreation are marked new before the walk picks items.
                CorrectionOnDeletedItem(synchronizerDataService, accessInfoId);
                // Top-level pruning covers both child lists of provider 0's root; an entry goes
                // when either provider rejects its state as a synchronizable root. The list is not
                // cleared between the two child lists, so removals found in the first are tried on
                // the second as well. Deeper entries drop out with a pruned parent, since the walk
                // never reaches them.
                var itemsForDeletion = new List<SyncStateFile>();
                foreach (var s in _Root[0].Children)
                {
                    foreach (var stateroot in s)
                    {
                        if ((!_Providers[0].CanSynchronizeRoot(stateroot.SyncStates[0])) || (!_Providers[1].CanSynchronizeRoot(stateroot.SyncStates[1])))
                        {
                            itemsForDeletion.Add(stateroot);
                        }
                    }
                    foreach (var itemToDelete in itemsForDeletion)
                    {
                        s.Remove(itemToDelete);
                    }
                }

                // walk on Tree and Synchronize

                for (int indexProvider = 0; indexProvider < 2; indexProvider++)
                {
                    tracer.Trace("Start with provider ", indexProvider);
                    _CurrentFolderItem = _Root[indexProvider];
                    foreach (SyncStateFile s in WorkOnFolder(synchronizerDataService, _CurrentFolderItem, indexProvider))
                    {
                        yield return s;
                    }
                    tracer.Trace("End with provider ", indexProvider);
                }
            }
        }

        /// <summary>
        /// Recursive iterator over one folder: it handles the folder's qualifying direct children
        /// for this provider, then descends into its subfolders; if the folder cannot work on
        /// sub-entries, its whole subtree is skipped.
        /// </summary>
        private IEnumerable<SyncStateFile> WorkOnFolder(ISynchronizerDataService synchronizerDataService, SyncStateFile currentFolderItem, int indexProvider)
        {
            var deleteList = currentFolderItem.Children[indexProvider].Where(x => x.SyncStates[0].FileState == ChangeType.Content).ToList();
            var indexProviderOther = indexProvider == 0 ? 1 : 0;

            using (var tracer = log.GetDebugMethodTracer(currentFolderItem))
            {
                if (currentFolderItem.CanWorkOnSubEntrys())
                {
                    // The filter yields deleted, then changed, then new children, reading the list
                    // by index with its count re-read each step, so a conflict copy appended at
                    // 371 during this loop can still be offered by the passes not yet finished.
                    foreach (SyncStateFile child in currentFolderItem.Children[indexProvider].GetItemsToSynchronize(indexProvider))
                    {
                        child.MakeCorrections();

                        // Taken after MakeCorrections; only the Conflict value is tested further
                        // down.
                        var direction = child.NeedToSynchronize();
                        ISyncStateEntry syncState = child.SyncStates[indexProvider];
                        ISyncStateEntry syncStateOther = child.SyncStates[indexProviderOther];
                        // Deleted entries skip the name check. Otherwise CreateNewName returns
                        // false when a same-named entry of the other provider still has to move or
                        // the provider-0 rename reports an error, and the child is then not
                        // yielded here; in every other case it returns true, possibly after
                        // renaming a clashing provider-0 entry.
                        if (child.IsDeleted() || CreateNewName(syncState, currentFolderItem, indexProvider))
                        {
                            // New entries skip the conflict analysis and go straight to the final
                            // yield.
                            if (child.IsNew())
                            {
                                tracer.Trace("the entry is a new one ", child.Id);
                            }
                            else
                            {
                                // The two flags merge parent moves and name changes into whether
                                // each side moved or renamed; e.g. parent moved on Provider1 and
                                // name changed on Provider2 sets both, and BothSides for either
                                // change sets both.
                                bool changedOnProvider1 = false;
                                bool changedOnProvider2 = false;

                                ChangeOnSide parentside = child.GetParentChanging();
                                if (parentside == ChangeOnSide.BothSides)
                                {
                                    changedOnProvider1 = changedOnProvider2 = true;
                                }
                                else
                                {
                                    changedOnProvider1 = parentside == ChangeOnSide.Provider1;
                                    changedOnProvider2 = parentside == ChangeOnSide.Provider2;
                                }

                                ChangeOnSide nameChanged = child.GetNameChanging();
                                if (nameChanged == ChangeOnSide.BothSides)
                                {
                                    changedOnProvider1 = changedOnProvider2 = true;
                                }
                                else
                                {
                                    if (!changedOnProvider1)
                                    {
                                        changedOnProvider1 = nameChanged == ChangeOnSide.Provider1;
                                    }
                                    if (!changedOnProvider2)
                                    {
                                        changedOnProvider2 = nameChanged == ChangeOnSide.Provider2;
                                    }
                                }

                                if (child.IsFolder)
                                {

                                    // A move or rename on both sides of a folder is recorded as a
                                    // rejected folder change before child.UseProom is called with
                                    // the data service.
                                    if (changedOnProvider1 && changedOnProvider2)
                                    {
                                        _SynchronizeStatistic.WriteOperationStep(child.Id, "RejectFolderChange", SynchronizeDirection.Conflict, ChangeType.Rename, FileSystemType.Directory, child.LastSyncName, child.GetDestinationPath(), child.SyncStates[0].Name, child.SyncStates[1].Name, child.LastSyncParentId.ToString(), child.SyncStates[0].IdParent, child.SyncStates[1].IdParent);
                                        tracer.Info("We have changes on a folder in PROOM and local. We use the PROOM entry", child);
                                        child.UseProom(synchronizerDataService);
                                    }
                                    else
                                    {
                                        // Otherwise a side with no move or rename whose Version
                                        // differs from LastSyncVersion has that version accepted
                                        // as synced, unless the Version is the deleted marker.
                                        if (!changedOnProvider1 && child.SyncStates[0].LastSyncVersion != child.SyncStates[0].Version
                                            && child.SyncStates[0].Version != Synchronizer.C_DELETED)
                                        {
                                            log.Info("Setze Version lokal", child);
                                            child.SyncStates[0].LastSyncVersion = child.SyncStates[0].Version;
                                        }
                                        if (!changedOnProvider2 && child.SyncStates[1].LastSyncVersion != child.SyncStates[1].Version
                                            && child.SyncStates[1].Version != Synchronizer.C_DELETED)
                                        {
                                            log.Info("Setze Version PROOM", child);
                                            child.SyncStates[1].LastSyncVersion = child.SyncStates[1].Version;
                                        }
                                    }
                                }
                                else
                                {
                                    // Files moved or renamed on both sides: a conflict copy is
                                    // created and appended to this folder's list, where the filter
                                    // may still offer it; the child itself continues below.
                                    if (changedOnProvider1 && changedOnProvider2)
                                    {
                                        tracer.Info("The parents are different", child.Id);
                                        var conflictChild = child.CreateAsNew(_accessInfoId, synchronizerDataService);
                                        currentFolderItem.Children[indexProvider].Add(conflictChild);
                                    }

                                    if (!child.IsNew())
                                    {
                                        // idxRenameChanged picks the side whose state includes a
                                        // content change when the other side's state is exactly a
                                        // rename: index 1 when provider 0 only renamed, index 0
                                        // when provider 1 only renamed. When both include content,
                                        // a conflict copy is made instead. Any other combination
                                        // falls through to the final yield.
                                        if (direction == SynchronizeDirection.Conflict)
                                        {
                                            var s1 = child.SyncStates[0].FileState;
                                            var s2 = child.SyncStates[1].FileState;
                                            int idxRenameChanged = -1;
                                            if (s1 == ChangeType.Rename && s2.HasFlag(ChangeType.Content))
                                            {
                                                idxRenameChanged = 1;
                                            }
                                            else if (s2 == ChangeType.Rename && s1.HasFlag(ChangeType.Content))
                                            {
                                                idxRenameChanged = 0;
                                            }
                                            else if (s1.HasFlag(ChangeType.Content) && s2.HasFlag(ChangeType.Content))
                                            {
                                                var conflictChild = child.CreateAsNew(_accessInfoId, synchronizerDataService);
                                                syncState = conflictChild.SyncStates[indexProvider];
                                                // The copy's name is checked with the roles swapped,
                                                // searching this provider's child list, which can
                                                // rename a clashing provider-0 entry; the result is
                                                // ignored and the copy is yielded before the child.
                                                CreateNewName(syncState, currentFolderItem, indexProviderOther);

                                                yield return conflictChild;
                                            }

                                            if (idxRenameChanged >= 0)
                                            {
                                                // The rename side is shown as unchanged with its
                                                // last synced version while the caller handles the
                                                // yielded child, then restored to a content change
                                                // (with its own version again, unless the operation
                                                // recorded a new one) and saved.
                                                var syncstate = child.SyncStates[idxRenameChanged];
                                                syncstate.FileState = ChangeType.None;
                                                var version = syncstate.LastSyncVersion;
                                                var currentVersion = syncstate.Version;
                                                syncstate.Version = syncstate.LastSyncVersion;
                                                yield return child;
                                                // Code after the yield runs only when the caller
                                                // asks for the next entry, so stopping the
                                                // enumeration here leaves the masked state in place.
                                                // Example: LastSyncVersion v1 and Version v2; the
                                                // caller sees v1, and afterwards Version returns to
                                                // v2 unless the caller moved it off v1.
                                                if (syncstate.Version == version)
                                                {
                                                    syncstate.Version = currentVersion;
                                                }
                                                // Reset whatever the caller set, so a version
                                                // recorded by the operation stands in Version
                                                // against the earlier LastSyncVersion.
                                                syncstate.LastSyncVersion = version;
                                                syncstate.FileState = ChangeType.Content;
                                                // Saves through the provider-specific method
                                                // matching the side whose state was altered.
                                                if (idxRenameChanged == 0)
                                                {
                                                    child.ModifySyncProvider1Data(synchronizerDataService);
                                                }
                                                else
                                                {
                                                    child.ModifySyncProvider2Data(synchronizerDataService);
                                                }
                                            }
                                        } //if (direction ==
                                    }
                                }
                            }
                            // Also reached after the masked yield above, so that child is yielded
                            // a second time with its restored state.
                            yield return child;
                        }
                    }

                    // Descends only after this folder's children are handled, so renames and
                    // conflict copies at this level exist before subfolders are examined; folders
                    // that are still new are not entered.
                    foreach (SyncStateFile child in currentFolderItem.Children[indexProvider].Where(p => p.IsFolder && !p.IsNew()))
                    {
                        foreach (SyncStateFile s in WorkOnFolder(synchronizerDataService, child, indexProvider))
                        {
                            yield return s;
                        }
                    }
                }
                else
                {
                    tracer.Trace("the current item ist not synchronized", currentFolderItem.SyncState, currentFolderItem.Id);
                }
            }
        }

        /// <summary>
        /// The conflict name uses provider 2's user id (index 1).
        /// </summary>
        private string GetUserName()
        {
            return _Providers[1].UserId;
        }

        /// <summary>
        /// Finds a same-name clash across providers in one folder: it looks among the other
        /// provider's children for a non-deleted entry with the same name, ignoring case, whose
        /// state for indexSource is a different object. No clash returns true at once; a clash with
        /// differing parents returns false so the move can happen first; otherwise provider 0's
        /// entry with that name is renamed to a free conflict name.
        /// </summary>
        private bool CreateNewName(ISyncStateEntry syncState, SyncStateFile currentFolderItem, int indexSource)
        {
            var indexOther = indexSource == 0 ? 1 : 0;
            SyncStateFile conflictState = currentFolderItem.Children[indexOther].GetEntryWithName(syncState.Name, indexOther);
            if (conflictState != null && conflictState.SyncStates[indexSource] != syncState)
            {
                if (conflictState.ParentsAreDifferent())
                {
                    log.Info("The parents are different we have no confict we nust first move the file", syncState.Name);
                    return false;
                }
                log.Info("We have a conflict with filename:", syncState.Name);
                string extension;
                string name;
                // A size of zero or below is taken as a folder, keeping the whole name; e.g.
                // report.txt with size 10 splits into report and .txt.
                if (syncState.Size <= 0)
                {
                    log.Info("We have a folder so we don't use the extension");
                    extension = string.Empty;
                    name = syncState.Name;
                }
                else
                {
                    extension = Path.GetExtension(syncState.Name);
                    name = Path.GetFileNameWithoutExtension(syncState.Name);
                }

                var userName = GetUserName();
                string newname = string.Empty;
                int counter = 0;
                // The counter goes -1, -2 and so on, and format slots 3 then 2 put the counter
                // before the extension, so with user u7 the first try is report-conflict-u7-1.txt.
                // A candidate is rejected when either provider's list for this folder already
                // holds it, and the loop always runs at least once.
                while (conflictState != null)
                {
                    counter--;
                    newname = string.Format("{0}-conflict-{1}{3}{2}", name, userName, extension, counter);
                    conflictState = currentFolderItem.Children[indexOther].GetEntryWithName(newname, indexOther);
                    if (conflictState == null)
                    {
                        conflictState = currentFolderItem.Children[indexSource].GetEntryWithName(newname, indexSource);
                    }
                } // rename == conflict

                // The entry renamed is whichever provider-0 child of this folder carries the
                // original name, and syncState now refers to that entry's provider-0 state, not
                // the state passed in.
                conflictState = currentFolderItem.Children[0].GetEntryWithName(syncState.Name, 0);
                syncState = conflictState.SyncStates[0];
                log.Info("Set the name to :", newname);
                // Rename request for provider 0 built from that entry's own Id and parent, so it
                // stays in the same folder.
                FileOperationData data = new FileOperationData
                {
                    Action = ChangeType.Rename,
                    Id = syncState.Id,
                    IdParent = syncState.IdParent,
                    Name = newname,
                    Type = conflictState.IsFolder ? FileSystemType.Directory : FileSystemType.File
                };
                // Logged before the operation runs, so the step is recorded whether or not the
                // rename succeeds.
                _SynchronizeStatistic.WriteOperationStep(conflictState.Id, "CONFLICT", SynchronizeDirection.None, ChangeType.None, data.Type, newname, conflictState.GetDestinationPath(), syncState.Name, newname);

                try
                {
                    // Only provider 0 is asked to rename.
                    var result = _Providers[0].FileOperation(data);
                    // A failed operation leaves the name unchanged and returns false; only an OK
                    // result stores the new name.
                    if (result.HasError())
                    {
                        log.Info("Fileoperation return null");
                        return false;
                    }
                    else if (result.State == Result.OK)
                    {
                        log.Info("the lokal filename has been changed");
                        syncState.Name = newname;
                    }
                }
                catch (Exception e)
                {
                    // Traced and rethrown, so the exception leaves the caller's enumeration.
                    log.TraceException(e);
                    throw;
                }
            }
            // Also true when the result has no error but is not OK, with the name left as it was.
            return true;
        }

        /// <summary>
        /// Reconciles deletions in one transaction on the data service, with the synchronizing flag
        /// raised on both providers and lowered in finally even when a check throws. For each
        /// provider tree it visits every entry, verifies deletions against the provider, collects
        /// entries deleted on both sides and entries to recreate, then detaches and deletes or
        /// saves them on the transaction's connection.
        /// </summary>
        internal void CorrectionOnDeletedItem(ISynchronizerDataService synchronizerDataService, Guid accessInfoId)
        {
            using (var tracer = log.GetDebugMethodTracer(synchronizerDataService))
            {
                var deletedItems = new List<SyncStateFile>();
                var changeItems = new List<SyncStateFile>();

                try
                {
                    _Providers[0].SetSynchronizingFlag(true);
                    _Providers[1].SetSynchronizingFlag(true);
                    synchronizerDataService.ExecuteTransaction((connection) =>
                    {
                        for (int indexProvider = 0; indexProvider < 2; indexProvider++)
                        {
                            var indexProviderOther = indexProvider == 0 ? 1 : 0;

                            WalkOnTree(_Root[indexProvider], ssf =>
                            {

                                // Deleted on this side: the provider must really no longer know
                                // the entry, or MakeCheckForDeletion throws and the whole pass
                                // stops.
                                if (ssf.SyncStates[indexProvider].IsDeleted())
                                {
                                    // test that provider entry was deleted
                                    MakeCheckForDeletion(_Providers[indexProvider], ssf.SyncStates[indexProvider].Id);

                                    if (ssf.SyncStates[indexProviderOther].IsDeleted())
                                    {
                                        // remove it from database;
                                        tracer.Info("Entry is delete on both side: ", ssf);
                                        // test that provider entry was deleted
                                        MakeCheckForDeletion(_Providers[indexProviderOther], ssf.SyncStates[indexProviderOther].Id);

                                        // Deleted on both sides: collected for removal from both
                                        // trees and from the database.
                                        deletedItems.Add(ssf);
                                    }
                                    else if (ssf.SyncStates[indexProviderOther].IsChanged())
                                    {
                                        // Deleted here but changed on the other side: the entry
                                        // and each consecutive ancestor deleted here are marked
                                        // new from the other side. The climb stops at the first
                                        // ancestor not deleted here and never marks the root,
                                        // whose parent is null; e.g. root/A/B/f with f, B and A
                                        // deleted here marks f, B and A.
                                        tracer.Info("Found deleted entry that is changed on the other side", ssf);
                                        // we need to recreate the entry;
                                        ssf.MarkAsNew(indexProviderOther);
                                        changeItems.Add(ssf);
                                        SyncStateFile selement = ssf.Parents[indexProvider];
                                        while (selement != null && selement.Parents[indexProvider] != null)
                                        {
                                            if (selement.SyncStates[indexProvider].IsDeleted())
                                            {
                                                selement.MarkAsNew(indexProviderOther);
                                                changeItems.Add(selement);
                                                selement = selement.Parents[indexProvider];
                                            }
                                            else
                                            {
                                                selement = null;
                                            }
                                        }
                                    }
                                }
                                else if (ssf.SyncStates[indexProvider].IsChanged() && !ssf.SyncStates[indexProviderOther].IsDeleted() && ssf.Parents[indexProvider].SyncStates[indexProviderOther].IsDeleted())
                                {
                                    // Changed here, alive on the other side, but with a parent
                                    // deleted there: the parent and each consecutive ancestor
                                    // deleted on the other side are marked new from this side,
                                    // again stopping below the root; the entry itself stays as it
                                    // is.
                                    tracer.Info("Found deleted entry that is changed on the other side", ssf);
                                    SyncStateFile selement = ssf.Parents[indexProvider];
                                    while (selement != null && selement.Parents[indexProvider] != null)
                                    {
                                        if (selement.SyncStates[indexProviderOther].IsDeleted())
                                        {
                                            selement.MarkAsNew(indexProvider);
                                            changeItems.Add(selement);
                                            selement = selement.Parents[indexProvider];
                                        }
                                        else
                                        {
                                            selement = null;
                                        }
                                    }
                                }

                                // Always true, so every entry of the tree is visited.
                                return true;
                            }, indexProvider);

                            // Removal waits until this tree's walk ends, since the walk is
                            // enumerating the child lists; each entry is detached from its parent
                            // in both trees and then deleted on the transaction's connection, so
                            // the second provider's walk no longer reaches it.
                            foreach (var itemToDelete in deletedItems)
                            {
                                for (int i = 0; i < 2; i++)
                                {
                                    if (itemToDelete.Parents[i] != null)
                                    {
                                        itemToDelete.Parents[i].Children[i].Remove(itemToDelete);
                                        itemToDelete.Parents[i] = null;
                                    }
                                }
                                // remove from db and thus set flag Deleted = 1
                                itemToDelete.Delete(synchronizerDataService, accessInfoId, connection);
                            }
                            // Cleared per provider so the second tree's pass starts with empty
                            // lists.
                            deletedItems.Clear();
                            // An ancestor marked for several entries appears once per entry and is
                            // saved that many times.
                            foreach(var additem in changeItems)
                            {
                                additem.Save(synchronizerDataService, connection);
                            }
                            changeItems.Clear();
                        }

                    });
                }
                finally
                {
                    _Providers[0].SetSynchronizingFlag(false);
                    _Providers[1].SetSynchronizingFlag(false);
                }
            }
        }



        /// <summary>
        /// Skipped entirely when ProviderConfig.UseOnlyDatabases is set; otherwise any information
        /// the provider still returns for the id throws DeletionStateInvalidException with that id.
        /// </summary>
        private void MakeCheckForDeletion(IDataProvider dataProvider, string id)
        {
            if (ProviderConfig.UseOnlyDatabases)
            {
                return;
            }
            if (dataProvider.GetInformation(id) != null)
            {
                throw new DeletionStateInvalidException(String.Format("CheckForDelete: The entry with the id {0} is marked as deleted but the provider has information about this entry", id), id);
            }
        }
    }
    /// <summary>
    /// Exposes the Id of the entry whose deleted state the provider contradicted.
    /// </summary>
    class DeletionStateInvalidException : Exception
    {
        internal string Id { get; private set;}
        internal DeletionStateInvalidException(string error, string id) : base (error) {
            Id = id;
        }
    }
}
