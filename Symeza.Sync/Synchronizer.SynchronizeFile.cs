/*
 * Carries one stored item's change from its source provider to the destination provider.
 * SynchronizeFile picks the direction, reduces the detected change to a single action with
 * GetAction, and logs a step named by GetMessageId. It then marks the item in progress, calls the
 * destination provider and records the result on the item. An exception from the provider becomes
 * a Failed result, and afterwards an error SyncState on the item.
 */
using System;

namespace Symeza.Sync
{
  public partial class Synchronizer
  {
    /// <summary>
    /// Applies one item's change on the destination provider: writes the step, runs the file
    /// operation, writes its result and updates the stored item from it.
    /// </summary>
    private void SynchronizeFile(SynchronizeProcessStatistic statistic, SyncStateFile file)
    {
      using (var tracer = log.GetMethodTracer(file))
      {
        var fsod = new FileSyncOperationData(_syncSettings, file, _provider[0], _provider[1]);
        var direction = file.NeedToSynchronize();
        // Provider1ToProvider2 makes index 0 the source; any other direction makes index 1 the
        // source. The destination is always the other index.
        var source = file.SyncStates[direction == SynchronizeDirection.Provider1ToProvider2 ? 0 : 1];
        var destination = file.SyncStates[direction == SynchronizeDirection.Provider1ToProvider2 ? 1 : 0];
        var metaData = fsod.GetSourceInformation();
        var action = GetAction(fsod.ChangeType(metaData), file.IsFolder);
        // With no action left, only the source version is updated and the item saved; no step or
        // result is written.
        if (action == ChangeType.None)
        {
          fsod.UpdateSourceVersion();
          file.Save(_synchronizerDataService);
          tracer.TraceEnd("nothing to synchronize");
          return;
        }

        // A rename or move takes the destination parent that matches the source's new parent.
        if ((action & ChangeType.Rename) != ChangeType.None)
        {
          fsod.SetSourceParentId(metaData.IdParent);
        }
        var data = new FileOperationData
        {
          SourceId = fsod.SourceId,
          Action = action,
          Id = fsod.DestinationId,
          IdParent = fsod.GetDestinationParentId(_synchronizerDataService),
          Name = source.Name,
          Size = fsod.Size,
          Type = file.IsFolder ? FileSystemType.Directory : FileSystemType.File,
          CreationTimeUtc = metaData == null ? DateTime.MinValue : metaData.CreationTimeUtc,
          LastWriteTimeUtc = metaData == null ? DateTime.MinValue : metaData.LastWriteTimeUtc,
          Open = fsod.SourceProvider.Open,
        };
        // The provider calls this during the operation. Each call reports progress, and while the
        // stop flag is set it also sets Cancel to ask the provider to abort.
        data.InfoOperationState = state =>
        {
          if (GetStopFlag())
          {
            state.Cancel = true;
          }
          statistic.WriteProgress(file.Id, state);
        };

        // The message id joins the action name with Folder or File; e.g. a created folder gives
        // "CreateFolder", a renamed and moved file "RenameMoveFile". The item is then stored as
        // Canceled, which the state queries show as running while the operation is under way.
        statistic.WriteOperationStep(file.Id, GetMessageId(action, data, destination) + (file.IsFolder ? "Folder" : "File"), direction, action, data.Type,
          data.Name, file.GetDestinationPath(), data.IdParent, destination.Name);
        ((ISyncState)file).SetSyncStateState(_synchronizerDataService, SyncState.Canceled, _syncSettings.AccessInfoId);

        IFileOperationResult result;
        Exception exception = null;
        try
        {
          result = fsod.DestinationProvider.FileOperation(data);
        }
        catch (Exception e)
        {
          tracer.TraceException(e);
          exception = e;
          result = new FileOperationResult { Id = data.Id, State = Result.Failed, AdvancedState = GetResultError(e), Exception = e };
        }

        // A null result is logged as Failed with ResultError.Unknown. The step id returned by
        // WriteResult is kept on the item.
        file.OperationStepId = result == null
          ? statistic.WriteResult(Result.Failed, ResultError.Unknown, (Exception)null)
          : statistic.WriteResult(result.State, result.AdvancedState, result.Exception);
        // A retry is asked for with a forced refresh, which Synchronize reports to its caller.
        if (result != null && result.State == Result.Retry)
        {
          _ForceRefreshWasSet = true;
        }

        // This runs before the exception's error state is applied, so that error state is the last
        // one saved.
        CheckResultFromFileOperation(file, fsod, data, result);
        if (exception != null)
        {
          file.SyncState = GetErrorState(exception);
          file.Save(_synchronizerDataService);
        }
        ReportSynchronisationEnd(file, fsod);
      }
    }

    /// <summary>
    /// One action for the destination: a delete or create wins over other flags; a folder has no
    /// content to change.
    /// </summary>
    private static ChangeType GetAction(ChangeType change, bool isFolder)
    {
      // Delete is tested first, so a change carrying both Delete and Create gives Delete.
      if ((change & ChangeType.Delete) != ChangeType.None)
      {
        return ChangeType.Delete;
      }
      if ((change & ChangeType.Create) != ChangeType.None)
      {
        return ChangeType.Create;
      }
      // Flags outside MoveAndModify are dropped.
      change &= ChangeType.MoveAndModify;
      if (isFolder)
      {
        // A folder whose only change is Content yields None, which SynchronizeFile treats as
        // nothing to synchronize.
        change &= ~ChangeType.Content;
      }
      return change;
    }

    private static string GetMessageId(ChangeType action, IFileOperationData data, ISyncStateEntry destination)
    {
      switch (action)
      {
        case ChangeType.Create:
          return "Create";
        case ChangeType.Delete:
          return "Delete";
        case ChangeType.Content:
          return "Change";
      }
      // Any other action is a rename and/or move, told apart by comparing the new name and parent
      // with the destination's stored ones. If neither differs, "Rename" is returned.
      var renamed = data.Name != destination.Name;
      var moved = data.IdParent != destination.IdParent;
      return renamed && moved ? "RenameMove" : (moved ? "Move" : "Rename");
    }
  }
}
