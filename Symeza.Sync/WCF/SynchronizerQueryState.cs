using System;
using System.IO;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.WCF
{
    /// <summary>
    /// Answers the Explorer extension's question for one local file from the stored items.
    /// </summary>
    public abstract class SynchronizerQueryState
    {
        protected readonly ISynchronizerDataService _synchronizerDataService;
        private string _DataDirectory;

        protected SynchronizerQueryState(ISynchronizerDataService synchronizerDataService)
        {
            _synchronizerDataService = synchronizerDataService;
        }

        protected abstract bool AreChangesDetected();

        protected abstract bool IsConfiguratorAttached();

        /// <summary>
        /// The database folder the caller uses; the sync root is its parent.
        /// </summary>
        public void SetDataDirectory(string dataDirectory)
        {
            _DataDirectory = dataDirectory;
        }

        /// <summary>
        /// proomKey is the local provider's id of the file. A file under the root that is not
        /// stored yet waits for synchronisation; one outside the root is not in the sync area.
        /// </summary>
        public SynchronizationStateResult GetSynchronizationState(string proomKey, string fullName)
        {
            if (!IsConfiguratorAttached())
            {
                return new SynchronizationStateResult { State = SynchronizationState.Unknown };
            }
            var info = _synchronizerDataService.GetSyncInformationById1(proomKey);
            if (info == null)
            {
                var root = string.IsNullOrEmpty(_DataDirectory) ? _synchronizerDataService.DataBaseFullFolder : _DataDirectory;
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar;
                var inRoot = fullName != null && fullName.StartsWith(root, StringComparison.Ordinal);
                return new SynchronizationStateResult { State = inRoot ? SynchronizationState.NotUpToDate : SynchronizationState.NotInSyncArea };
            }
            var syncState = (SyncState)info.SyncState;
            if (syncState >= SyncState.SyncErrorDataIntegrityPossible)
            {
                return new SynchronizationStateResult { State = SynchronizationState.Error };
            }
            if (syncState == SyncState.Canceled || syncState == SyncState.Suspended)
            {
                return new SynchronizationStateResult { State = SynchronizationState.Processing };
            }
            if (string.IsNullOrEmpty(info.Id2) || info.Version1 != info.LastSyncVersion1 || info.Version2 != info.LastSyncVersion2)
            {
                return new SynchronizationStateResult { State = SynchronizationState.NotUpToDate };
            }
            return new SynchronizationStateResult { State = SynchronizationState.Ok };
        }
    }
}
