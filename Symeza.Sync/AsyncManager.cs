/*
 * Bundles a sync state, the data of one file operation and a callback whose signature takes those
 * two together with a FileSyncOperationData and an operation result; the constructor stores all
 * three references as given.
 */
using System;
using Symeza.Sync.IO;

namespace Symeza.Sync
{
    internal class AsyncManager
    {
        private ISyncState _SyncState;
        private Action<ISyncState, FileSyncOperationData, IFileOperationData, IFileOperationResult> _Callback;
        IFileOperationData _Data;

        internal AsyncManager(ISyncState sync, IFileOperationData fileOperationData, Action<ISyncState, FileSyncOperationData, IFileOperationData, IFileOperationResult> callback)
        {
            _SyncState = sync;
            _Callback = callback;
            _Data = fileOperationData;
        }
    }
}
