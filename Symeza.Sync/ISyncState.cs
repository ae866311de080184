/*
 * Declares how an item is paired across providers: ISyncState holds one ISyncStateEntry per side
 * plus its parents, computes a direction with NeedToSynchronize, and persists itself through an
 * ISynchronizerDataService, where Save and Delete accept an optional open connection and Delete
 * and SetSyncStateState are scoped by an access-info id.
 */
using System;
using System.Data;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync
{
    /// <summary>
    /// One item seen from both providers.
    /// </summary>
    public interface ISyncState
    {
        Guid Id { get; }

        ISyncStateEntry[] SyncStates { get; }

        ISyncState[] Parents { get; }

        SyncState SyncState { get; set; }

        string LastSyncName { get; set; }

        Guid OperationStepId { get; set; }

        string GetDestinationPath();

        SynchronizeDirection NeedToSynchronize();

        bool SubmitSynchronisation(ChangeType successfulAction);

        bool SetSyncStateState(ISynchronizerDataService synchronizerDataService, SyncState newState, Guid accessInfoId);

        bool Save(ISynchronizerDataService synchronizerDataService, IDbConnection connection = null);

        bool Delete(ISynchronizerDataService synchronizerDataService, Guid accessInfoId, IDbConnection connection = null);
    }

    /// <summary>
    /// One provider's side of an item.
    /// </summary>
    public interface ISyncStateEntry
    {
        string Name { get; set; }

        string Id { get; set; }

        string IdParent { get; set; }

        string Version { get; set; }

        string LastSyncVersion { get; set; }

        ChangeType FileState { get; set; }

        SyncState SyncState { get; set; }

        long Size { get; set; }

        IFileMetadata GetFileInformation(IDataProvider provider);

        /// <summary>
        /// ResetState and NeedToSynchronize here act on one side and return nothing or a bool,
        /// while ISyncState.NeedToSynchronize returns a direction covering both sides.
        /// </summary>
        void ResetState();

        bool NeedToSynchronize();
    }
}
