/*
 * Works out the source and destination sides of one synchronized item from the direction its sync
 * state reports. The constructor fixes that mapping once, and every later member reads entry ids,
 * versions and states through it. ChangeType classifies the pending change from the source entry
 * and fresh metadata. GetDestinationParentId resolves where the item belongs on the destination
 * side. The Get…Information methods fetch metadata from the matching provider, except for entries
 * carrying the deleted marker. UpdateSourceVersion then records the source version as synced.
 */
using Symeza.Sync.DataAccess.Interfaces;
using System;

namespace Symeza.Sync
{
    internal class FileSyncOperationData
    {
        /// <summary>
        /// Supplies AccessInfoId when GetDestinationParentId looks up the parent's sync state.
        /// </summary>
        private readonly SyncSettings _syncSettings;
        ISyncState _SyncState;
        ISyncStateEntry _SyncStateEntrySource;
        ISyncStateEntry _SyncStateEntryDestination;

        IDataProvider _ProviderSource;
        IDataProvider _ProviderDestination;
        String _SourceParentId;
        String _DestinationParentId;
        SynchronizeDirection _SynchronizeDirection;

        /// <summary>
        /// Size comes from the source entry, so it follows the chosen direction.
        /// </summary>
        internal long Size
        {
            get
            {
                return _SyncStateEntrySource.Size;
            }
        }

        internal FileSyncOperationData(SyncSettings syncSettings, ISyncState syncStateFile, IDataProvider provider1, IDataProvider provider2)
        {
            _syncSettings = syncSettings;
            _SyncState = syncStateFile;
            // SyncStates index 0 belongs to provider1 and index 1 to provider2. Each case below
            // therefore swaps entries and providers together, which keeps every entry with its own
            // provider.
            _SynchronizeDirection = _SyncState.NeedToSynchronize();
            switch (_SynchronizeDirection)
            {
                case Sync.SynchronizeDirection.Provider1ToProvider2:
                    _SyncStateEntrySource = _SyncState.SyncStates[0];
                    _SyncStateEntryDestination = _SyncState.SyncStates[1];
                    _ProviderSource = provider1;
                    _ProviderDestination = provider2;
                    break;
                case Sync.SynchronizeDirection.Provider2ToProvider1:
                    _SyncStateEntrySource = _SyncState.SyncStates[1];
                    _SyncStateEntryDestination = _SyncState.SyncStates[0];
                    _ProviderSource = provider2;
                    _ProviderDestination = provider1;
                    break;
            }

            // Parent ids are copied into fields so SetSourceParentId and GetDestinationParentId
            // can replace them without changing the entries.
            _SourceParentId = _SyncStateEntrySource.IdParent;
            _DestinationParentId = _SyncStateEntryDestination.IdParent;
        }

        internal String SourceId
        {
            get
            {
                return _SyncStateEntrySource.Id;
            }
        }

        internal String SourceParentId
        {
            get
            {
                return _SourceParentId;
            }
        }

        internal String DestinationParentId
        {
            get
            {
                return _DestinationParentId;
            }
        }

        internal String DestinationId
        {
            get
            {
                return _SyncStateEntryDestination.Id;
            }
        }

        internal IDataProvider SourceProvider
        {
            get
            {
                return _ProviderSource;
            }
        }

        internal IDataProvider DestinationProvider
        {
            get
            {
                return _ProviderDestination;
            }
        }

        /// <summary>
        /// Returns a known destination parent id directly. Otherwise it finds the sync state of the
        /// source parent and takes that state's entry on the other side. If there is none, it falls
        /// back to the destination provider's root id.
        /// </summary>
        internal string GetDestinationParentId(Symeza.Sync.DataAccess.Interfaces.ISynchronizerDataService synchronizerDataService)
        {
            if (!string.IsNullOrEmpty(DestinationParentId)) return (DestinationParentId);
            // No information about the destination parent with the specified id

            ISyncState syncStateInstance;
            if (_SynchronizeDirection == Sync.SynchronizeDirection.Provider1ToProvider2)
            {
                // Index 0 is the source side in this direction, so a match's entry at index 1 is
                // the destination counterpart. On this path the result is returned without being
                // stored, so each call repeats the lookup.
                syncStateInstance = SyncStateFiles.FindId(_syncSettings.AccessInfoId, synchronizerDataService, 0, SourceParentId);
                if (syncStateInstance != null)
                {
                    return syncStateInstance.SyncStates[1].Id;
                }
                return DestinationProvider.GetRootId();
            }
            
            // Mirror of the branch above for Provider2ToProvider1: the source is index 1, the
            // counterpart is index 0, and here the result is stored in _DestinationParentId.
            syncStateInstance = SyncStateFiles.FindId(_syncSettings.AccessInfoId, synchronizerDataService, 1, SourceParentId);
            if (syncStateInstance != null)
                _DestinationParentId = syncStateInstance.SyncStates[0].Id;
            else
                _DestinationParentId = DestinationProvider.GetRootId();

            return DestinationParentId;
        }

        /// <summary>
        /// After this, Version equals LastSyncVersion, so ChangeType returns None unless FileState
        /// is set or the destination version is empty.
        /// </summary>
        internal void UpdateSourceVersion()
        {
            _SyncStateEntrySource.LastSyncVersion = _SyncStateEntrySource.Version;
        }

        /// <summary>
        /// Order matters: missing metadata means Delete, an empty destination version forces Create,
        /// an explicit FileState wins, then version equality, name and parent checks.
        /// </summary>
        internal ChangeType ChangeType(IFileMetadata metaData)
        {
            // Metadata that is null, or whose Id equals the empty Guid's string form, counts as
            // gone. GetSourceInformation returns null for entries marked deleted, so these reach
            // this branch.
            if ((metaData == null) ||
                (metaData.Id == Guid.Empty.ToString()))
            {
                return Sync.ChangeType.Delete;
            }

            if (_SyncStateEntryDestination.Version == String.Empty)
            {
                // Side effect: this overwrites the source FileState, so the Create value persists on
                // the entry after this call.
                _SyncStateEntrySource.FileState = Sync.ChangeType.Create;
            }

            // A FileState other than None is returned as is. This includes the Create value set
            // just above.
            if (_SyncStateEntrySource.FileState != Sync.ChangeType.None)
            {
                return _SyncStateEntrySource.FileState;
            }

            // For example, Version "7" and LastSyncVersion "7" mean nothing changed since the last
            // sync, and the result is None.
            if (_SyncStateEntrySource.Version == _SyncStateEntrySource.LastSyncVersion)
            {
                return Sync.ChangeType.None;
            }

            // A name that differs from the name at the last sync is reported as Rename.
            if (_SyncState.LastSyncName != metaData.Name)
            {
                return Sync.ChangeType.Rename;
            }

            // A changed parent, that is a move, is also reported as Rename, not as a separate
            // change type.
            if (_SyncStateEntrySource.IdParent != metaData.IdParent)
            {
                return Sync.ChangeType.Rename;
            }

            // The version changed while the name and parent match, so only the content differs.
            return Sync.ChangeType.Content;
        }

        /// <summary>
        /// Clearing the destination parent makes the next GetDestinationParentId resolve it again
        /// from the new source parent.
        /// </summary>
        internal void SetSourceParentId(String sourceParentId)
        {
            _SourceParentId = sourceParentId;
            _DestinationParentId = "";
        }

        /// <summary>
        /// Returns null for an entry marked deleted without asking the provider. ChangeType turns
        /// that null into Delete.
        /// </summary>
        internal IFileMetadata GetSourceInformation()
        {
            if (_SyncStateEntrySource.Version == Synchronizer.C_DELETED)
                return (null);

            return SourceProvider.GetInformation(SourceId);
        }

        internal IFileMetadata GetDestinationInformation()
        {
            if (_SyncStateEntryDestination.Version == Synchronizer.C_DELETED)
                return (null);
            return DestinationProvider.GetInformation(DestinationId);
        }

        /// <summary>
        /// For a deleted entry this fetches the parent's metadata instead, so the provider still
        /// gets an item to finish with.
        /// </summary>
        private IFileMetadata GetDestinationInformationForRefresh()         // For Cleaning temporary files
        {
            if (_SyncStateEntryDestination.Version == Synchronizer.C_DELETED)
            {
                return DestinationProvider.GetInformation(DestinationParentId);
            }
            return DestinationProvider.GetInformation(DestinationId);
        }

        private IFileMetadata GetSourceInformationForRefresh()         // For Cleaning temporary files
        {
            if (_SyncStateEntrySource.Version == Synchronizer.C_DELETED)
            {
                return SourceProvider.GetInformation(SourceParentId);
            }
            return SourceProvider.GetInformation(SourceId);
        }

        /// <summary>
        /// Notifies the source provider first, then the destination provider, each with the
        /// metadata from the refresh helpers.
        /// </summary>
        internal void SynchronisationFinishForItem()
        {
            SourceProvider.SynchronisationFinishForItem(GetSourceInformationForRefresh());
            DestinationProvider.SynchronisationFinishForItem(GetDestinationInformationForRefresh());
        }
    }
}
