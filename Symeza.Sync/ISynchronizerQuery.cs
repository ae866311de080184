/*
 * Declares the read-only queries behind the configurator's lists, selected by provider id, item id
 * or time range, and ISyncOperation, a get-only view of one operation with its path, account, size
 * and state.
 */
using System;
using System.Collections.Generic;

namespace Symeza.Sync
{
    /// <summary>
    /// The configurator's lists: errors, pending operations and history.
    /// </summary>
    public interface ISynchronizerQuery
    {
        List<SyncError> GetFileOperationsWithErrors();

        List<SyncOperationInformation> GetFileOperations(int providerId, bool checkForCanSynchronize);

        List<SyncOperationInformation> GetFileOperationsNotSynchronized(int providerId);

        List<SyncOperationStep> GetSyncOperationsForItem(Guid itemId);

        List<SyncOperationStep> GetSyncOperations(DateTime fromTime, DateTime toTime);
    }

    /// <summary>
    /// Exposes only getters, so consumers cannot change an operation through this interface.
    /// </summary>
    public interface ISyncOperation
    {
        Guid Id { get; }

        string Name { get; }

        string Path { get; }

        string AccountName { get; }

        long Size { get; }

        SyncOperationState OperationState { get; }
    }
}
