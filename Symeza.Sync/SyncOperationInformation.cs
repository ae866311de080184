using System;

namespace Symeza.Sync
{
    /// <summary>
    /// An item waiting for synchronisation, as the configurator lists it.
    /// </summary>
    public class SyncOperationInformation : ISyncOperation
    {
        public Guid Id { get; set; }

        public Guid AccessInfoId { get; set; }

        public string FileId { get; set; }

        public string FileIdParent { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string AccountName { get; set; }

        public long Size { get; set; }

        public bool IsFolder { get; set; }

        public SyncState SyncState { get; set; }

        public string Key
        {
            get { return FileId + "_" + AccessInfoId; }
        }

        /// <summary>
        /// Started or suspended items run, error states (4 and above) failed, the rest wait.
        /// </summary>
        public SyncOperationState OperationState
        {
            get
            {
                if (SyncState >= SyncState.SyncErrorDataIntegrityPossible)
                {
                    return SyncOperationState.Error;
                }
                if (SyncState == SyncState.Canceled || SyncState == SyncState.Suspended)
                {
                    return SyncOperationState.Running;
                }
                return SyncOperationState.Ready;
            }
        }
    }
}
