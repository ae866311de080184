/*
 * Keeps two data providers, at index 0 and 1, in step through a store of paired sync records
 * scoped by one AccessInfoId. AttachProvider or LoadProviders must run first: they wire each
 * provider's callbacks back into this instance and make sure a root record linking both root ids
 * exists. RefreshAllProvider then builds a SyncStateFilesCache and asks each provider to refresh
 * its state. While it does, the provider reports items through NotifyItemsFromProvider1/2, which
 * update matching records or insert new ones. Only after a successful refresh does Synchronize
 * walk FilesToSync, check each item's direction with both providers, and record the outcome.
 * _CurrentState and the lock-guarded stop flag are shared by both operations and by Start and
 * Stop.
 */
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Symeza.Sync.LocalResources;

namespace Symeza.Sync
{
  public partial class Synchronizer : IDisposable, ISynchronizerEvents
  {
    /// <summary>
    /// Its AccessInfoId is passed to every store query, record and delete below, so all sync
    /// records handled here belong to that one id.
    /// </summary>
    readonly SyncSettings _syncSettings;

    /// <summary>
    /// Passed on to ProviderFactory when providers are loaded; its ClearAllPools is called whenever
    /// the stop flag is set or seen as set.
    /// </summary>
    private readonly IProomSyncDataService _proomSyncDataService;
    /// <summary>
    /// Null until AttachProvider or LoadProviders has run; nearly every method below indexes it at
    /// 0 and 1.
    /// </summary>
    public DataProvidersContainer Providers
    {
      get { return _provider; }
    }
    /// <summary>
    /// Source of the store service taken in the constructor and of the providers built in
    /// LoadProviders.
    /// </summary>
    readonly IDataAccessFactory _dataAccessFactory;

    /// <summary>
    /// Container indexed by provider position and also enumerated by SetCultureToProvider.
    /// </summary>
    DataProvidersContainer _provider;
    /// <summary>
    /// Replaced on each non-database RefreshAllProvider; the notify callbacks and
    /// CollectInformationFromProvider dereference it, so providers may only report items after a
    /// refresh has created it.
    /// </summary>
    SyncStateFilesCache _SyncDataCache;
    /// <summary>
    /// Gate for Synchronize: true only after both providers were collected successfully, or at once
    /// when ProviderConfig.UseOnlyDatabases is set.
    /// </summary>
    bool _ProvidersStateAreRefreshed;

    internal const string C_DELETED = "DELETED";
    private static readonly Symeza.ProSystem.Trace.PTracer log = Symeza.ProSystem.Trace.PTrace.getTracer(Symeza.Sync.Const.NameSpaceForTrace, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

    private static Synchronizer _SynchronizerSingleton = null;
    /// <summary>
    /// Store for the sync records; taken from the factory once and used for every read, save and
    /// delete in this class.
    /// </summary>
    private readonly ISynchronizerDataService _synchronizerDataService;

    /// <summary>
    /// CanRun means idle, Active means a refresh or synchronization is running, IsStopped means a
    /// stop was requested and Start has not been called since.
    /// </summary>
    private enum SynchronizerState { Active, CanRun, IsStopped };
    /// <summary>
    /// Starts as CanRun so the first RefreshAllProvider is allowed to proceed.
    /// </summary>
    private SynchronizerState _CurrentState = SynchronizerState.CanRun;

    #region constructor
    /// <summary>
    /// DoStartOperations runs on the store before anything else touches it. Setting the culture
    /// here cannot reach the providers because none are attached yet; AttachProvider applies it
    /// again later.
    /// </summary>
    public Synchronizer(SyncSettings syncSettings, CultureInfo culture, IProomSyncDataService proomSyncDataService, IDataAccessFactory dataAccessFactory)
    {
      _syncSettings = syncSettings;
      _proomSyncDataService = proomSyncDataService;
      _dataAccessFactory = dataAccessFactory;

      _synchronizerDataService = _dataAccessFactory.GetSynchronizerDataService();
      _synchronizerDataService.DoStartOperations();

      CurrentCulture = culture;
    }
    #endregion

    #region client interface functions
    /// <summary>
    /// Reads the provider from the static _SynchronizerSingleton instance, not from the instance it
    /// is called on.
    /// </summary>
    internal static IDataProvider GetDataProvider(int index)
    {
      return _SynchronizerSingleton._provider[index];
    }

    /// <summary>
    /// Set by RefreshAllProvider(true). It stays set through failed refreshes until one succeeds,
    /// and Synchronize clears it after each synchronized file, ORing it into its forceRefresh
    /// output first.
    /// </summary>
    bool _ForceRefreshWasSet;

    /// <summary>
    /// Returns false without doing anything unless the state is CanRun, so a second call while
    /// Active or after Stop is refused. Otherwise the configuration is checked, provider 0 is
    /// collected, then provider 1, and the result is whether both succeeded.
    /// </summary>
    public bool RefreshAllProvider(bool forceRefresh)
    {
      // In database-only mode the refresh counts as done without contacting the providers or
      // building a cache.
      if (ProviderConfig.UseOnlyDatabases)
      {
        _ProvidersStateAreRefreshed = true;
        return true;
      }
      using (var tracer = log.GetMethodTracer())
      {
        if(_CurrentState != SynchronizerState.CanRun)
        {
          return false;
        }

        // A false argument does not clear a force request left over from an earlier call.
        if(forceRefresh)
        {
          _ForceRefreshWasSet = true;
        }
        // Cleared before collecting, so a refresh that fails or throws leaves Synchronize blocked
        // until a later refresh succeeds.
        _ProvidersStateAreRefreshed = false;

        // we create a new helper to collect everything about the states from the sync_database and the providers about the metadata
        _SyncDataCache = new SyncStateFilesCache(_syncSettings.AccessInfoId, _synchronizerDataService);

        // CheckConfigurationData may reset providers and clear the store; when it fails, the
        // method ends with a "configuration changed" trace and returns false.
        if (CheckConfigurationData())
        { 
          if(_CurrentState == SynchronizerState.CanRun)
          {
            try
            {
              // While Active, IsActive reports true and any other RefreshAllProvider call is
              // refused.
              _CurrentState = SynchronizerState.Active;

              // get the states from sync_database to _SyncDataCache (the _SyncDataCache collects also the states deleted)
              var success1 = CollectInformationFromProvider(0, _syncSettings.AccessInfoId);

              // get the metadata from providers and compare it with the data collected in _SyncDataCache
              var success2 = CollectInformationFromProvider(1, _syncSettings.AccessInfoId );

              // Both providers are always collected, even when the first fails, because each call
              // runs before the results are combined.
              _ProvidersStateAreRefreshed = success1 & success2;

              if(_ProvidersStateAreRefreshed)
              {
                _ForceRefreshWasSet = false;
                // Sends a ClearMessage info with an empty text; OnInfo drops it when the previous
                // error or info message was also empty.
                OnInfo(new SynchronizeInformationEventArgs {InformationType = InformationType.ClearMessage, Message=string.Empty});
              }
              tracer.TraceEnd("result", _ProvidersStateAreRefreshed);
            }
            finally
            {
              // Runs even when collection throws: a stop requested meanwhile leaves the
              // synchronizer IsStopped, otherwise it returns to CanRun.
              if(GetStopFlag())
              {
                _CurrentState = SynchronizerState.IsStopped;
              }
              else
              {
                _CurrentState = SynchronizerState.CanRun;
              }
            }
          }
          return _ProvidersStateAreRefreshed;
        }
        tracer.TraceEnd("configuration changed");
        return false;
      }
    }

    /// <summary>
    /// Neither provider changed gives true. If only one changed, the other must allow a reset; then
    /// that other one, the changed one and the store are reset. If both changed, both must allow a
    /// reset before both are reset and the store is cleared. In database-only mode it returns true
    /// at once.
    /// </summary>
    private bool CheckConfigurationData()
    {
      if (ProviderConfig.UseOnlyDatabases)
      {
        return true;
      }
      using(var tracer = log.GetDebugMethodTracer())
      { 
        var confChange1 = _provider[0].ConfigurationChanged;
        var confChange2 = _provider[1].ConfigurationChanged;
        if (confChange1 || confChange2)
        {
          tracer.Info(string.Format("Confchange1 {0}, Confchange2 {1}", confChange1, confChange2));
        }

        if (confChange1)
        {
          if (!confChange2)
          {
            return CheckConfigurationData(_provider[0], _provider[1]);
          }
          string err;
          // The && chain stops at the first false call, so err holds the message from the check or
          // reset that failed.
          if (_provider[0].CanReset(out err) && _provider[1].CanReset(out err) && _provider[0].Reset(out err) && _provider[1].Reset(out err) && Reset(out err))
          {
            return true;
          }
          OnError(new SynchronizeErrorEventArgs { Message = err });
          return false;
        }
        if (confChange2)
        {
          return CheckConfigurationData(_provider[1], _provider[0]);
        }
      }
      return true;
    }

    /// <summary>
    /// Only the unchanged provider is asked CanReset; the changed one is reset without that check.
    /// The resets run in order: unchanged provider, changed provider, then the store.
    /// </summary>
    private bool CheckConfigurationData(IDataProvider providerWhichChangedConfiguration, IDataProvider provider)
    {
      using(var tracer = log.GetDebugMethodTracer())
      { 
        string err;
        if (provider.CanReset(out err) && provider.Reset(out err) && providerWhichChangedConfiguration.Reset(out err) && Reset(out err))
        {
          return true;
        }
        tracer.Error("Configuration can not be reset", err);
        OnError(new SynchronizeErrorEventArgs { Message = err });
        return false;
      }
    }

    /// <summary>
    /// Clearing the store also recreates the root record. Always reports success with an empty
    /// error text.
    /// </summary>
    private bool Reset(out string err)
    {
      ClearDatabase();
      err = string.Empty;
      return true;
    }

    /// <summary>
    /// Provider 0 gets the Provider1 callbacks and provider 1 the Provider2 ones. Each callback
    /// then works on its own half of a record: SyncStates[0] or SyncStates[1]. Afterwards the
    /// current culture is pushed to both providers and the root record is created if missing.
    /// </summary>
    public bool AttachProvider(DataProvidersContainer providers)
    {
      using (var tracer = log.GetMethodTracer(providers))
      {
        _provider = providers;
        _provider[0].SetSynchronizerInterface(new ProviderNotify(NotifyFromProvider1, NotifyItemsFromProvider1, ClearErrorStateProvider1, ShowMessage));
        _provider[1].SetSynchronizerInterface(new ProviderNotify(NotifyFromProvider2, NotifyItemsFromProvider2, ClearErrorStateProvider2, ShowMessage));

        SetCultureToProvider();
        CreateRootEntry();
        tracer.Trace("providers attached", _provider[0], _provider[1]);
        return true;
      }
    }

    /// <summary>
    /// Replaces any attached container with a newly built one and wires it the same way as
    /// AttachProvider.
    /// </summary>
    public void LoadProviders(SyncSettings syncSettings)
    {
      _provider = ProviderFactory.LoadProviders(syncSettings, _proomSyncDataService, _dataAccessFactory);
      AttachProvider(_provider);
    }

    /// <summary>
    /// Routes a provider message to the Error or Info event; both go through the same
    /// repeated-message check.
    /// </summary>
    private void ShowMessage(bool error, string message)
    {
      if (error)
        OnError(new SynchronizeErrorEventArgs {Message = message});
      else
        OnInfo(new SynchronizeInformationEventArgs {Message = message});
    }

    #endregion
    /// <summary>
    /// Kept in the static MessageResources.Culture, so it is shared with every resource lookup,
    /// including CreateMessageString.
    /// </summary>
    System.Globalization.CultureInfo CurrentCulture
    {
      get
      {
        return Symeza.Sync.LocalResources.MessageResources.Culture;
      }
      set
      {
        // A null culture is ignored and the current one stays in effect.
        if(value != null)
        {
          Symeza.Sync.LocalResources.MessageResources.Culture = value;
          SetCultureToProvider();
        }
      }
    }

    /// <summary>
    /// Does nothing before providers are attached, and skips null entries in the container.
    /// </summary>
    private void SetCultureToProvider()
    {
      if (_provider != null)
      {
        foreach (var provider in _provider)
        {
          if(provider != null)
          {
            provider.SetCulture(CurrentCulture);
          }
        }
      }
    }

    /// <summary>
    /// Makes sure one record pairs the two provider root ids. When none exists, one is created with
    /// Guid.Empty as id, both versions and last-synced versions set to "1", empty parent ids and no
    /// pending change. AttachProvider and ClearDatabase both call it.
    /// </summary>
    private void CreateRootEntry()
    {
      using (log.GetMethodTracer())
      {

        var rootid1 = _provider[0].GetRootId();
        var rootid2 = _provider[1].GetRootId();
        if (_synchronizerDataService.GetSyncInformationCountById1AndId2(rootid1, rootid2, _syncSettings.AccessInfoId) == 0)
        {
          var syncStateFile = new SyncStateFile(_syncSettings.AccessInfoId) { Id = Guid.Empty, SyncState = SyncState.None };

          syncStateFile.SyncStates[0].Id = rootid1;
          syncStateFile.SyncStates[0].IdParent = string.Empty;
          syncStateFile.SyncStates[0].Version = syncStateFile.SyncStates[0].LastSyncVersion = "1";
          syncStateFile.SyncStates[0].FileState = ChangeType.None;

          syncStateFile.SyncStates[1].Id = rootid2;
          syncStateFile.SyncStates[1].IdParent = string.Empty;
          syncStateFile.SyncStates[1].Version = syncStateFile.SyncStates[1].LastSyncVersion = "1";
          syncStateFile.SyncStates[1].FileState = ChangeType.None;

          // Passes a null connection, unlike the notify inserts, which save inside
          // ExecuteTransaction with its connection.
          syncStateFile.Save(_synchronizerDataService, null);
        }
      }
    }


    /// <summary>
    /// Read and written only under _LockerStopFlag; Stop sets it and only Start clears it.
    /// </summary>
    bool _StopFlag;

    object _LockerStopFlag = new object();
    /// <summary>
    /// Does nothing unless the last refresh succeeded. forceRefresh comes back true when
    /// _ForceRefreshWasSet was set at the time any file finished synchronizing.
    /// </summary>
    public void Synchronize(out bool forceRefresh)
    {
      forceRefresh = false;
      try
      { 
        // Set without checking the previous state; the finally block below moves it to CanRun or
        // IsStopped on every exit, including the early returns.
        _CurrentState = SynchronizerState.Active;
        using (var tracer = log.GetMethodTracer(_ProvidersStateAreRefreshed))
        {
          if (_ProvidersStateAreRefreshed)
          {
            // GetStopFlag only reads the flag, so it stays set after this return until Start is
            // called.
            if (GetStopFlag())
            {
              tracer.TraceEnd("the stop flag is set, so we clear the flag and abort the synchronize operation");
              return;
            }
            if (CheckConfigurationData())
            {
              // The statistic object is disposed when the run ends; its Start, Step, Finish and
              // Progress events are forwarded to this instance's subscribers for the whole run.
              using (SynchronizeProcessStatistic statistic = new SynchronizeProcessStatistic(_syncSettings, _synchronizerDataService))
              {
                AttachEvents(statistic);

                try
                {
                  // FilesToSync is an iterator, so its cleanup, state reset and loading run on the
                  // first step of this loop, inside the try; an exception there reaches the outer
                  // catch.
                  foreach (SyncStateFile fileToSync in FilesToSync(statistic, _synchronizerDataService))
                  {
                    try
                    {
                      // Checked before each file; returning here still passes through the using
                      // and finally blocks, which leave the state IsStopped.
                      if (GetStopFlag())
                      {
                        statistic.SetEndFlag(SynchronizeOperationFinished.CancelByUser);
                        return;
                      }

                      // Conflict items are skipped on purpose; for the write directions both
                      // providers must agree before the file is synchronized, otherwise the item
                      // is left for a later run.
                      var direction = fileToSync.NeedToSynchronize();
                      switch (direction)
                      {
                        case SynchronizeDirection.Provider1ToProvider2:
                        case SynchronizeDirection.Provider2ToProvider1:
                          // Each provider gets its own state as the first argument and the other
                          // side's state as the second.
                          if (!(_provider[0].CanSynchronize(direction, fileToSync.SyncStates[0], fileToSync.SyncStates[1]) && _provider[1].CanSynchronize(direction, fileToSync.SyncStates[1], fileToSync.SyncStates[0])))
                          {
                            continue;
                          }
                          SynchronizeFile(statistic, fileToSync);
                          forceRefresh |= _ForceRefreshWasSet;
                          _ForceRefreshWasSet = false;
                          break;
                        case SynchronizeDirection.Conflict:
                          break;
                      }
                    }
                    catch (Exception e)
                    {
                      statistic.SetEndFlag(SynchronizeOperationFinished.Exception);
                      HandleException(e);
                    }
                  }

                  // Chooses the final end flag after the loop; it is set even when a per-file
                  // exception already set Exception.
                  if (_ForceRefreshWasSet)
                  {
                    statistic.SetEndFlag(SynchronizeOperationFinished.ForceRefresh);
                  }
                  else
                  {
                    statistic.SetEndFlag(SynchronizeOperationFinished.Normal);
                  }
                }
                catch (DeletionStateInvalidException e)
                {
                  HandleException(e);
                }
                catch (Exception e)
                {
                  statistic.SetEndFlag(SynchronizeOperationFinished.Exception);
                  HandleException(e);
                }
              }
            }
          }
          else
          {
            tracer.TraceEnd("Providerstate are not refreshed");
          }
        }
      }
      finally
      {
        if(GetStopFlag())
        {
          _CurrentState = SynchronizerState.IsStopped;
        }
        else
        {
          _CurrentState = SynchronizerState.CanRun;
        }
      }
    }

    /// <summary>
    /// Every exception is logged; all but DeletionStateInvalidException are also raised through the
    /// Exception event.
    /// </summary>
    private void HandleException(Exception e)
    {
      log.TraceException(e);
      if (e is DeletionStateInvalidException)
      {
        return;
      }
      OnException(new SynchronizeExceptionArgs {Exception = e});
    }

    private void DetachEvents(SynchronizeProcessStatistic synchronizeProcess)
    {
      synchronizeProcess.Start -= synchronizeProcess_Start;
      synchronizeProcess.Step -= synchronizeProcess_Step;
      synchronizeProcess.Finish -= synchronizeProcess_Finish;
    }

    /// <summary>
    /// Forwards four statistic events to the subscribers of this instance's events.
    /// </summary>
    private void AttachEvents(SynchronizeProcessStatistic synchronizeProcess)
    {
      synchronizeProcess.Start += synchronizeProcess_Start;
      synchronizeProcess.Step += synchronizeProcess_Step;
      synchronizeProcess.Finish += synchronizeProcess_Finish;
      synchronizeProcess.Progress += synchronizeProcess_Progress;
    }

    /// <summary>
    /// Subscribers receive the statistic object as sender, not this synchronizer.
    /// </summary>
    void synchronizeProcess_Progress(object sender, FileProgressEventArgs e)
    {
      if (_Progress != null)
      {
        _Progress(sender, e);
      }
    }

    void synchronizeProcess_Finish(object sender, SynchronizeOperationFinish e)
    {
      if (_Finished != null) _Finished(sender, e);
    }

    void synchronizeProcess_Step(object sender, SyncOperationStep e)
    {
      if (_Step != null) _Step(sender, e);
    }

    void synchronizeProcess_Start(object sender, EventArgs e)
    {
      if (_Start != null) _Start(sender, e);
    }

    /// <summary>
    /// Recreates the root record right after clearing, so the store does not stay without it.
    /// </summary>
    public void ClearDatabase()
    {
      _synchronizerDataService.ClearDatabases();
      CreateRootEntry();
    }

    /// <summary>
    /// The provider is given a callback that polls the stop flag, so it can abort a long refresh.
    /// On success, SaveDeleted receives the provider index and a callback that asks the same
    /// provider to refresh information for each deleted element's parent id.
    /// </summary>
    private bool CollectInformationFromProvider(int providerIndex, Guid accessInfoId)
    {
      using (var tracer = log.GetDebugMethodTracer(providerIndex))
      { 
        RefreshStateResult refresh = _provider[providerIndex].RefreshState(() => GetStopFlag());

        if (refresh.Successful)
        {
          bool rootElementWasDeleted;
          _SyncDataCache.SaveDeleted(providerIndex, accessInfoId, out rootElementWasDeleted, elementToDelete => { _provider[providerIndex].RefreshInformation(elementToDelete.SyncStates[providerIndex].IdParent); });

          tracer.Trace("RefreshState for Provider ", providerIndex, " return true");

          if (rootElementWasDeleted)
          {
            // Raised directly through _Info, so it skips the repeated-message check and does not
            // change _LastMessage.
            _Info?.Invoke(this, new SynchronizeInformationEventArgs
            {
              InformationType = InformationType.ItemsDeletedThatAreNotSynchronized,
              Message = string.Empty
            });
          }
          return true;
        }
        // A failed refresh caused by a stop reports CancelByUser; any other failure forwards the
        // provider's error flag, message and ForceStop value.
        if (GetStopFlag())
        {
          OnError(new SynchronizeErrorEventArgs { Message = MessageResources.CancelByUser});
        }
        else
        {
          tracer.Error("RefreshState for Provider ", providerIndex, " return false", refresh.Message);
          OnError(new SynchronizeErrorEventArgs { State = refresh.ErrorFlag, Message = refresh.Message, ForceStop = refresh.ForceStop });
        }
        return false;
      }
    }

    /// <summary>
    /// A null operation record is allowed and nothing is reported for it.
    /// </summary>
    private void ReportSynchronisationEnd(ISyncState fileToSync,
      FileSyncOperationData fsod)
    {
      if (fsod != null)
      {
        fsod.SynchronisationFinishForItem();
      }
    }

    #region static functions to find CreateStatusMessage
    /// <summary>
    /// IOException and its subclasses map to ResultError.IOException; every other exception maps to
    /// GeneralException.
    /// </summary>
    private ResultError GetResultError(Exception e)
    {
      if (e is System.IO.IOException)
      {
        return ResultError.IOException;
      }
      return ResultError.GeneralException;
    }

    /// <summary>
    /// Unimportant exceptions leave the item as None; important ones flag possible data integrity
    /// problems.
    /// </summary>
    private SyncState GetErrorState(Exception e)
    {
      if (!ExceptionChecker.IsImportant(e))
      {
        return SyncState.None;
      }
      return SyncState.SyncErrorDataIntegrityPossible;

    }
    #endregion

    /// <summary>
    /// Writes the outcome of one file operation to its record. A null result is saved as
    /// SyncErrorDataIntegrityPossible. An OK delete removes the record, and an OK result that is
    /// not PartiallyOK copies destination metadata. A Cancel result is saved as None. Every other
    /// result is mapped by its AdvancedState.
    /// </summary>
    private void CheckResultFromFileOperation(ISyncState currentSyncState, FileSyncOperationData fsd, IFileOperationData data, IFileOperationResult resultFileOperation)
    {
      using (var tracer = log.GetMethodTracer(currentSyncState, fsd, data, resultFileOperation))
      {
        #region resultfromfileOperation le null -> problem happen
        if (resultFileOperation == null)
        {
          tracer.Error("Resultfromfileoperation is null!!!");
          currentSyncState.SyncState = SyncState.SyncErrorDataIntegrityPossible;
          currentSyncState.Save(_synchronizerDataService, null);
          return;
        }
        #endregion

        // Starts from None; the error branches below override it, and a Cancel result keeps None
        // and is saved unchanged.
        currentSyncState.SyncState = SyncState.None;

        if (resultFileOperation.State == Result.OK)
        {
          #region delete sync_record if deletion is ok
          if (data.Action == ChangeType.Delete)
          {
            currentSyncState.Delete(_synchronizerDataService, _syncSettings.AccessInfoId);
            return;
          }
          #endregion

          // A PartiallyOK result is saved as None but keeps its old versions and change bits, so
          // it is picked up again next time.
          if (resultFileOperation.AdvancedState != ResultError.PartiallyOK)
          {
            #region find which is source and destination for the synchronization and complete the currentSate object to update the sync_information
            int indexSource;
            int indexDestination;
            var sync = currentSyncState.NeedToSynchronize();
            // An upload (Provider1ToProvider2) has its source at index 0 and its destination at
            // index 1; a download the opposite pair. The destination slot is then overwritten with
            // what the destination provider reports.
            if (sync == SynchronizeDirection.Provider1ToProvider2)
            {
              indexSource = 0;
              indexDestination = 1;
            }
            else
            {
              // Reached for every direction other than Provider1ToProvider2, so indexes 1 and 0
              // are also used if NeedToSynchronize returns anything else.
              indexSource = 1;
              indexDestination = 0;
            }

            #region if a new file or directory we got a new id
            // Runs before the destination information is read, so the destination slot already
            // carries the id the operation returned.
            if (data.Action == ChangeType.Create)
            {
              currentSyncState.SyncStates[indexDestination].Id = resultFileOperation.NewId;
            }
            #endregion


            #region update the metadata information with the destinationprovider
            var destinationInformation = fsd.GetDestinationInformation();
            // When no destination information comes back, no version, name or change bit is
            // updated, and the source side keeps its pending changes.
            if (destinationInformation != null)
            {
              currentSyncState.SyncStates[indexDestination].IdParent = destinationInformation.IdParent;
              currentSyncState.SyncStates[indexDestination].LastSyncVersion = currentSyncState.SyncStates[indexDestination].Version = destinationInformation.Version;
              // Clears only the change bits just synchronized; with FileState Create|Rename and
              // Action Rename, Create stays set and the item is not yet finished on this side.
              currentSyncState.SyncStates[indexSource].FileState &= ~data.Action;
              if (currentSyncState.SyncStates[indexSource].FileState == ChangeType.None) // syncinformations may be not changed after syncronisation
              {
                // Example: a source side with FileState Modify and Action Modify drops to None, so
                // its LastSyncVersion becomes its current Version and the item counts as in sync
                // on that side.
                currentSyncState.SyncStates[indexSource].LastSyncVersion = currentSyncState.SyncStates[indexSource].Version;
              }
              currentSyncState.SyncStates[indexDestination].Name = currentSyncState.LastSyncName = destinationInformation.Name;
              // The destination size is copied from the source side rather than read from the
              // destination information.
              currentSyncState.SyncStates[indexDestination].Size = currentSyncState.SyncStates[indexSource].Size;
            }
            #endregion

            #region refresh information from the server if the action was a move

            if (data.Action == ChangeType.Rename)
            {
              fsd.GetSourceInformation();
            }
            #endregion

            #region save the syncronisation for the changes
            // Changes are submitted to both providers only once every pending change on the source
            // side is cleared; a partial result leaves them unsubmitted.
            if (currentSyncState.SyncStates[indexSource].FileState == ChangeType.None)
            {
              fsd.SourceProvider.SubmitChanges(fsd.SourceId);
              fsd.DestinationProvider.SubmitChanges(fsd.DestinationId);
            }
            #endregion

            currentSyncState.SubmitSynchronisation(data.Action);
            #endregion
          }
        }
        #region synchronizationerror
        else if (resultFileOperation.State != Result.Cancel)
        {
          // Fehlerbehandlung
          log.Warn(string.Format("CheckResultFromFileOperation: Error, AdvanceState: {0} for AccessInfoId: {1}, Id1: {2}, Id2: {3}, Name 1: {4}, Name 2: {5}",
              resultFileOperation.AdvancedState,
              currentSyncState.Id,
              currentSyncState.SyncStates[0].Id,
              currentSyncState.SyncStates[1].Id,
              currentSyncState.SyncStates[0].Name,
              currentSyncState.SyncStates[1].Name));
          switch (resultFileOperation.AdvancedState)
          {
            case ResultError.FileNotExists:
              {
                // A too-long path cannot be fixed by retrying, so the item is marked
                // SyncWishCanceled, saved, and no further handling runs.
                if (resultFileOperation.Exception is System.IO.PathTooLongException)
                {
                  currentSyncState.SyncState = SyncState.SyncWishCanceled;
                  currentSyncState.Save(_synchronizerDataService, null);
                  return;
                }
                // dies geschieht wenn versehtntlich eine Datei direkt in PROOM geloche wird
                if (data.Action != ChangeType.Create)
                {
                  currentSyncState.SyncState = SyncState.SyncErrorDataIntegrityPossible;
                }
              }
              break;
            case ResultError.Authorisation:
              {
                currentSyncState.SyncState = SyncState.SyncErrorDataIntegrityPossible;
                // The state is always set to SyncErrorDataIntegrityPossible. For an upload delete
                // the record is also removed from the store.
                if (currentSyncState.NeedToSynchronize() == SynchronizeDirection.Provider1ToProvider2)
                {
                  //es geht von proom nach local und die datei ist auf proom gelöscht worden
                  if (data.Action == ChangeType.Delete)
                  {
                    // lösche den Eintrag im sync_database
                    currentSyncState.Delete(_synchronizerDataService, _syncSettings.AccessInfoId);
                  }
                }
              }
              break;
            case ResultError.ServerFileCacheErrorOverflow:
              {
                currentSyncState.SyncState = SyncState.SyncErrorDataIntegrityPossible;
              }
              break;
            default:
              {
                // A failed Create becomes SyncWishCanceled; every other failed action becomes
                // SyncErrorDataIntegrityPossible.
                currentSyncState.SyncState = data.Action == ChangeType.Create ? SyncState.SyncWishCanceled : SyncState.SyncErrorDataIntegrityPossible;
              }
              break;
          }
        }
        #endregion
        // Reached by successful non-delete results, including PartiallyOK, by Cancel, and by every
        // error case that did not return early.
        currentSyncState.Save(_synchronizerDataService, null);
      }
    }

    /// <summary>
    /// Nothing runs until enumeration starts. Then, in order, deleted project rooms are removed,
    /// error states from the last run are reset, records are loaded with the given filter, and a
    /// tree is built from them. Items are yielded one at a time, and the tracer is disposed when
    /// enumeration ends or is abandoned.
    /// </summary>
    private IEnumerable<SyncStateFile> FilesToSync(SynchronizeProcessStatistic synchronizeStatistic, ISynchronizerDataService synchronizerDataService)
    {
      using (var tracer = log.GetMethodTracer())
      { 
        // reset the error state from a previous operation
        CheckForDeletedProjectRoomsLocal(synchronizerDataService);
        synchronizerDataService.ResetSyncInformationsState(_syncSettings.AccessInfoId);

        // ToList loads every matching record before the tree is built, so the query is finished
        // before any item is synchronized.
        var rows = SyncStateFile.Load(_syncSettings.AccessInfoId, _synchronizerDataService, "i_syncstate<=1")
          .ToList();

        var helper = SyncStateFileTree.Create(_syncSettings.AccessInfoId, synchronizeStatistic, _provider, rows);

        foreach (var entry in helper.GetItemsToSynchronize(synchronizerDataService, _syncSettings.AccessInfoId))
        {
          tracer.Trace("Item to synchronize", entry.SyncStates[0].Name, entry.SyncStates[1].Name);
          yield return entry;
        }
      }
    }

    /// <summary>
    /// Groups deleted records by IdParent1, then walks down breadth-first from the deleted root
    /// ids. Each id that has children is pushed on a stack, and the stack is enumerated last-in
    /// first-out. Example: roots [R], R has child A, A has child B. The pushes are R then A, so
    /// DeleteDeletedSyncInformations is called with A, then R, then "ROOTID".
    /// </summary>
    private void CheckForDeletedProjectRoomsLocal(ISynchronizerDataService synchronizerDataService)
    {
      var deletedRootIds = synchronizerDataService.GetDeletedRootIds(_syncSettings.AccessInfoId);
      if (deletedRootIds.Count > 0)
      {
        var sortedItems = new Dictionary<string, List<string>>();
        synchronizerDataService.GetDeletedSyncInformations(_syncSettings.AccessInfoId).ToList().ForEach(x =>
        {
          var p = x.IdParent1;
          if (!sortedItems.ContainsKey(p))
          {
            sortedItems.Add(p, new List<string>());
          }
          sortedItems[p].Add(x.Id1);
        });


        var hierachieFromFathertoChilds = new Stack<string>();
        hierachieFromFathertoChilds.Push("ROOTID");
        var nextIds = new List<string>();
        nextIds.AddRange(deletedRootIds);
        while (nextIds.Count > 0)
        {
          var act = nextIds[0];
          // Removing the group after its first visit means an id reached twice is not walked
          // again.
          nextIds.Remove(act);
          if (sortedItems.ContainsKey(act))
          {
            hierachieFromFathertoChilds.Push(act);
            foreach (var elem in sortedItems[act])
            {
              nextIds.Add(elem);
            }
            // Ids without children are never pushed; they are only passed on through their
            // parent's group.
            sortedItems.Remove(act);
          }
        }

        foreach (var entry in hierachieFromFathertoChilds)
        {
          _synchronizerDataService.DeleteDeletedSyncInformations(entry, _syncSettings.AccessInfoId);
        }
      }
    }

    #region Metadata Provider Interface
    /// <summary>
    /// Wraps a single notification so the batch path handles it.
    /// </summary>
    internal bool NotifyFromProvider1(INotifyData notifyData)
    {
      return NotifyItemsFromProvider1(new List<INotifyData> { notifyData });
    }

    /// <summary>
    /// Each notification is looked up in the cache by its provider-0 id. A match is updated in
    /// place through ModifyForNotify1; all unmatched ones become new records, inserted together in
    /// one transaction. It returns false when a stop was requested, and that check runs only after
    /// the inserts are done.
    /// </summary>
    internal bool NotifyItemsFromProvider1(List<INotifyData> notifyItems)
    {
      using (var tracer = log.GetMethodTracer(notifyItems.Count))
      {
        var newEntries = new List<INotifyData>();
        foreach (var notifyData in notifyItems)
        {
          var SyncstateFile = _SyncDataCache.FindIdAndRemove(0, notifyData.Id);
          log.Debug("After Find AccessInfoId And Remove");
          if (SyncstateFile != null)
          {
            SyncstateFile.ModifyForNotify1(_synchronizerDataService, notifyData);
            log.Debug("After ModifyForNotify1");
          }
          else
          {
            newEntries.Add(notifyData);
          }
        }
        if(newEntries.Count > 0)
        {
          log.Info("Need to insert", newEntries.Count);
          _synchronizerDataService.ExecuteTransaction(connection =>
          {
            foreach (var newEntry in newEntries)
            {
              var SyncstateFile = CreateForNotify(0, newEntry);
              SyncstateFile.Save(_synchronizerDataService, connection);
            }

          });
        }

        if (GetStopFlag())
        {
          return false;
        }
        return true;
      }
    }

    private void ClearErrorStateProvider1(string id)
    {
      ClearErrorState(id, 0);
    }

    private void ClearErrorStateProvider2(string id)
    {
      ClearErrorState(id, 1);
    }

    /// <summary>
    /// Passes 0 as the new positive state for that id on the given provider side.
    /// </summary>
    private void ClearErrorState(string id, int providerIndex)
    {
      _synchronizerDataService.UpdateSyncInformationPositiveState(id, providerIndex, 0, _syncSettings.AccessInfoId);
    }

    internal bool NotifyFromProvider2(INotifyData notifyData)
    {
      return NotifyItemsFromProvider2(new List<INotifyData> { notifyData });
    }

    /// <summary>
    /// Works like the provider-1 path, but looks records up by the provider-1 id. New records are
    /// built before the transaction, and only the saves run inside it.
    /// </summary>
    internal bool NotifyItemsFromProvider2(List<INotifyData> notifyItems)
    {
      using (var tracer = log.GetMethodTracer(notifyItems.Count))
      {
        var itemsToInsert = new List<SyncStateFile>();
        foreach (var notifyData in notifyItems)
        {
          var SyncstateFile = _SyncDataCache.FindIdAndRemove(1, notifyData.Id);
          string newName = null;

          if (SyncstateFile == null)
          {
            #region calculate root name
            // A new item directly under provider 1's root gets a name from provider 0, which is
            // also handed back to provider 1. If the name comes back unchanged, newName goes back
            // to null and the notification's own name is kept.
            if (notifyData.IdParent == _provider[1].GetRootId())
            {
              newName = _provider[0].CreateNameForRootElement(notifyData.Name);
              _provider[1].SetNewNameForRootElement(notifyData.Id, newName);
              if (newName == notifyData.Name) newName = null;
            }
            #endregion
            SyncstateFile = CreateForNotify(1, notifyData);
            if (newName != null)
            {
              SyncstateFile.SyncStates[1].Name = newName;
            }
            itemsToInsert.Add(SyncstateFile);
          }
          else
          {
            SyncstateFile.ModifyForNotify2(_synchronizerDataService, notifyData);
          }
        }
        if (itemsToInsert.Count > 0)
        {
          log.Info("Items to insert", itemsToInsert.Count);
          _synchronizerDataService.ExecuteTransaction(connection =>
          {
            foreach (var item in itemsToInsert)
            {
              item.Save(_synchronizerDataService, connection);
            }
          });
        }

        if (GetStopFlag())
        {
          return false;
        }
        return true;
      }
    }

    private SyncStateFile CreateForNotify(int index, INotifyData notifyData)
    {
      return SyncStateFile.Create(_syncSettings.AccessInfoId, index, notifyData);
    }


    #endregion

    #region IDisposable
    public void Dispose()
    {
    }
    #endregion

    #region events
    /// <summary>
    /// Explicit interface events, so subscribers must go through an ISynchronizerEvents reference;
    /// each adds to or removes from a private delegate field below.
    /// </summary>
    event EventHandler ISynchronizerEvents.Start
    {
      add
      {
        _Start += value;
      }
      remove
      {
        _Start -= value;
      }
    }
    event EventHandler<SynchronizeOperationFinish> ISynchronizerEvents.Finish
    {
      add
      {
        _Finished += value;
      }
      remove
      {
        _Finished -= value;
      }
    }
    event EventHandler<FileProgressEventArgs> ISynchronizerEvents.Progress
    {
      add
      {
        _Progress += value;
      }
      remove
      {
        _Progress -= value;
      }
    }
    event EventHandler<SyncOperationStep> ISynchronizerEvents.Step
    {
      add
      {
        _Step += value;
      }
      remove
      {
        _Step -= value;
      }
    }
    event EventHandler<SynchronizeExceptionArgs> ISynchronizerEvents.Exception
    {
      add
      {
        _Exception += value;
      }
      remove
      {
        _Exception -= value;
      }
    }
    event EventHandler<SynchronizeErrorEventArgs> ISynchronizerEvents.Error
    {
      add
      {
        _Error += value;
      }
      remove
      {
        _Error -= value;
      }
    }
    event EventHandler<SynchronizeInformationEventArgs> ISynchronizerEvents.Info
    {
      add
      {
        _Info += value;
      }
      remove
      {
        _Info -= value;
      }
    }

    private EventHandler _Start;
    private EventHandler<SynchronizeOperationFinish> _Finished;
    private EventHandler<FileProgressEventArgs> _Progress;
    private EventHandler<SyncOperationStep> _Step;
    private EventHandler<SynchronizeExceptionArgs> _Exception;
    private EventHandler<SynchronizeErrorEventArgs> _Error;
    private EventHandler<SynchronizeInformationEventArgs> _Info;
    /// <summary>
    /// Unlike errors and infos, exceptions are raised every time, with no repeated-message check.
    /// </summary>
    protected virtual void OnException(SynchronizeExceptionArgs exception)
    {
      if (_Exception != null) _Exception(this, exception);
    }

    /// <summary>
    /// Shared by OnError and OnInfo: a message equal to the last one raised through either event is
    /// dropped. Example: Error "X" followed by Info "X" raises only the error. The field only
    /// changes when a handler is present.
    /// </summary>
    private string _LastMessage;
    protected virtual void OnError(SynchronizeErrorEventArgs error)
    {
      if (_Error != null && _LastMessage != error.Message)
      {
        _LastMessage = error.Message;
        _Error(this, error);
      }
    }

    protected virtual void OnInfo(SynchronizeInformationEventArgs info)
    {
      if (_Info != null && _LastMessage != info.Message)
      {
        _LastMessage = info.Message;
        _Info(this, info);
      }
    }

    #endregion




    /// <summary>
    /// Only CanRun moves to IsStopped here. An Active run keeps its state until its own finally
    /// block sees the flag and sets IsStopped.
    /// </summary>
    private void SetStopFlag()
    {
      lock (_LockerStopFlag)
      {
        if (_CurrentState == SynchronizerState.CanRun)
        {
          _CurrentState = SynchronizerState.IsStopped;
        }
        _StopFlag = true;
        _proomSyncDataService.ClearAllPools();
      }
    }

    /// <summary>
    /// Returns whether a stop was pending, clearing it in the same lock.
    /// </summary>
    private bool ClearStopFlag()
    {
      lock (_LockerStopFlag)
      {
        if (_StopFlag)
        {
          _StopFlag = false;
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Each read that finds the flag set also calls ClearAllPools, so operations that poll the flag
    /// repeat that call until Start clears it.
    /// </summary>
    public bool GetStopFlag()
    {
      lock (_LockerStopFlag)
      {
        if (_StopFlag)
        {
          _proomSyncDataService.ClearAllPools();
        }
        return _StopFlag;
      }
    }

    /// <summary>
    /// May be called while a refresh or synchronization is running; it takes effect at that
    /// operation's next GetStopFlag check.
    /// </summary>
    public void Stop()
    {
      SetStopFlag();
    }

    /// <summary>
    /// Resets the error states of the records for this AccessInfoId through the store.
    /// </summary>
    public void ResetErrors()
    {
      _synchronizerDataService.ResetErrors(_syncSettings.AccessInfoId);
    }

    /// <summary>
    /// Builds the resource key from the direction prefix, msgId and an OK or Error suffix. For
    /// example msgId "Copy", Provider1ToProvider2 and result "ok/1" give "PROOMCopyOK". "CONFLICT" is used
    /// as given.
    /// </summary>
    public static string CreateMessageString(string msgId, string fileName, SynchronizeDirection direction, string result, string para1, string para2, string para3, string para4, string para5)
    {
      string resID;

      if (msgId != "CONFLICT")
      {
        // Every direction other than Provider1ToProvider2 gets the "LOCAL" prefix. Example: msgId
        // "Copy", Provider2ToProvider1, result "failed/2" gives "LOCALCopyError".
        resID = direction == SynchronizeDirection.Provider1ToProvider2 ? "PROOM" : "LOCAL";
        resID += msgId;

        // With a null or empty result no OK or Error suffix is added, so the key is just the
        // prefix plus msgId.
        if (!string.IsNullOrEmpty(result))
        {
          // Only the text before the first slash is compared, without regard to case, so "ok" and
          // "OK/5" both count as OK.
          if (result.Split('/')[0].ToUpper() != "OK")
            resID += "Error";
          else
            resID += "OK";
        }
      }
      else
      {
        resID = msgId;
      }

      var format = MessageResources.ResourceManager.GetString(resID, MessageResources.Culture);

      // A missing resource gives a placeholder text naming the key, so the message is still
      // formatted instead of being empty.
      if (string.IsNullOrEmpty(format))
        format = "CHECK resource for ID'" + resID + "'";

      // fileName fills {0} and para1 to para5 fill {1} to {5} of the resource format.
      return string.Format(format, fileName, para1, para2, para3, para4, para5);
    }

    #region Control
    /// <summary>
    /// Clears the stop flag and sets CanRun whatever the current state is. Returns true when a stop
    /// had been pending.
    /// </summary>
    public bool Start()
    {
      var stopWasPending = ClearStopFlag();
      _CurrentState = SynchronizerState.CanRun;
      return stopWasPending;
    }

    /// <summary>
    /// Reads _CurrentState without taking _LockerStopFlag, as do CanRun and IsStopped below.
    /// </summary>
    public bool IsActive()
    {
      return _CurrentState == SynchronizerState.Active;
    }

    public bool CanRun()
    {
      return _CurrentState == SynchronizerState.CanRun;
    }

    public bool IsStopped()
    {
      return _CurrentState == SynchronizerState.IsStopped;
    }
    #endregion
  }
}
