/*
 * Hosts a WCF service that lets a single connected configurator client drive periodic file
 * synchronization and receive its progress, messages and icon states. The constructor opens the
 * host on a background task and prepares a one-shot timer. Register captures the client's callback
 * channel and starts a first refresh cycle two seconds later. Each cycle runs on its own thread,
 * guarded by _InTimer. It loads the sync settings and, for each one, builds a new Synchronizer,
 * binds its events and repeats refresh and synchronize passes, then rearms the timer for 2 or 120
 * seconds. An IPC remoting module lets another process call Execute on a singleton, which forwards
 * to a statically stored Synchronization.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Symeza.ProSystem.Trace;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.Service.LocalResources;
using Symeza.Sync.Service.WCF;
using Messages = Symeza.Sync.Service.LocalResources.Messages;

namespace Symeza.Sync.Service
{
  /// <summary>
  /// One object serves every call, and calls may arrive on several threads at once, so shared state
  /// is guarded by _Locker, _InTimerLock and a lock on TraceSteps itself.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
  [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple)]
  internal class ConfigurationService : IConfigurationService, IDisposable, ISynchronizerTrigger
  {
    /// <summary>
    /// Register reads the receive timeout of this host's first endpoint, and Close shuts the host
    /// down on a delayed background thread.
    /// </summary>
    private ServiceHost _ServiceHost;

    #region network communication

    /// <summary>
    /// The callback channel of the one registered configurator, or null when none is connected.
    /// </summary>
    private IConfigurationCallBack _CallbackHandler;

    private IConfigurationCallBack CallbackHandler
    {
      get => _CallbackHandler;
      // Any assignment, including null, resets _currentState to Initialize, so the next
      // SetIconState with a real state is sent to the newly connected client instead of being
      // dropped as unchanged.
      set
      {
        _CallbackHandler = value;
        _currentState = SynchronizeState.Initialize;
      }
    }

    /// <summary>
    /// Set true each time a refresh cycle is launched and false when the configurator disconnects.
    /// </summary>
    internal static bool ConfigurationServiceActive { get; private set; }

    private object _Locker = new object();   // make sure only one thread accesses the resource
    /// <summary>
    /// True from a successful Register until the channel closes. StartTimer arms the timer only
    /// while it is true, and Refresh does nothing while it is false.
    /// </summary>
    private bool _ConfiguratorIsRegistered = false;
    private bool _shutdownInitiated = false;

    /// <summary>
    /// The host is opened on the thread pool, so construction does not wait for it. The timer is
    /// one-shot (AutoReset false), so each cycle must rearm it in StartRefreshCycle's finally
    /// block.
    /// </summary>
    internal ConfigurationService()
    {
      System.Threading.Tasks.Task.Run(StartWcfConfigurationHost);

      _Timer = new System.Timers.Timer();
      _Timer.AutoReset = false;
      _Timer.Interval = TIMER_INTERVAL;
      _Timer.Elapsed += _Timer_Elapsed;

      log.Info("Add event handler for SystemEvents");
    }

    #endregion

    #region synchronisation

    private Synchronizer _Synchronizer;
    /// <summary>
    /// Set when ForceRefresh arrives during a running cycle. The cycle's finally block consumes it
    /// and rearms the timer for 2 seconds instead of 120.
    /// </summary>
    private bool _ForceRefreshAgain;
    /// <summary>
    /// Replaced at the start of each non-stopped cycle and handed to every Synchronizer created
    /// during that cycle.
    /// </summary>
    private IProomSyncDataService _proomSyncDataService;
    private System.Timers.Timer _Timer;
    /// <summary>
    /// Raised by CloseApplication only after the service has been stopped, closed and disposed.
    /// </summary>
    public Action CloseIsInitiated;

    /// <summary>
    /// Null whenever no synchronizer exists, so every use of it goes through a null check.
    /// </summary>
    private DataProvidersContainer _Providers => _Synchronizer?.Providers;

    internal static readonly IDataAccessFactory DataAccessFactory = new DataAccessFactory();

    /// <summary>
    /// Disabling the timer first matters. StartTimer returns early while the timer is enabled, so
    /// an already armed 2 s timer would otherwise keep its old countdown instead of restarting it.
    /// </summary>
    void ISynchronizerTrigger.ForceRefresh(IDataProvider provider)
    {
      lock (_InTimerLock)
      {
        // A request during a cycle is kept for when the cycle ends.
        if (_InTimer)
        {
          _ForceRefreshAgain = true;
          return;
        }
      }
      _Timer.Enabled = false;
      StartTimer(2000);
    }

    /// <summary>
    /// Returns an empty list when there is no synchronizer or when the remote-filesystem provider
    /// does not implement IProomService.
    /// </summary>
    List<ProjectSpaceData> IConfigurationService.GetProjectSpaceInformation()
    {
      if (_Providers?.Get(ProviderType.RemoteFilesystem) is IProomService proom)
        return proom.GetProjectInformation().ToList();
      else
        return new List<ProjectSpaceData>();
    }

    void IConfigurationService.ResetErrors()
    {
      _Synchronizer?.ResetErrors();
    }

    /// <summary>
    /// The copy is taken under the lock, so the caller receives a snapshot that later step events
    /// cannot change while it is being returned.
    /// </summary>
    List<SyncOperationStep> IConfigurationService.GetTraceHistory()
    {
      lock (TraceSteps) return TraceSteps.ToList();
    }

    /// <summary>
    /// Guards _InTimer and _ForceRefreshAgain. _InTimer is true while a cycle thread runs, which
    /// keeps at most one cycle running at a time.
    /// </summary>
    private readonly object _InTimerLock = new object();
    private bool _InTimer;

    #endregion

    #region update report

    /// <summary>
    /// This is the normal 120 s wait between cycles. A shorter interval, such as the 100 ms or 2 s
    /// that Start and ForceRefresh set, also makes Refresh request repeated passes.
    /// </summary>
    private const int TIMER_INTERVAL = 120 * 1000;

    private bool _CheckProjectSpacesAreAvailable = true;
    /// <summary>
    /// The mode of a Stop that is under way, and None otherwise. Error events are shown only while
    /// it is None, and CreateSynchronizer stops a new synchronizer while it is not None.
    /// </summary>
    private StopMode _StopOperationState;
    /// <summary>
    /// Together with _LastId, this limits progress callbacks for the same transfer to about one per
    /// second.
    /// </summary>
    private DateTime _NextProgressTime = DateTime.Now;
    private Guid _LastId = Guid.Empty;
    /// <summary>
    /// Set to -1 by Start. Example: after Start, the first step raises it to 0 without changing the
    /// icon, and the second step sees 0 and sets the Start icon.
    /// </summary>
    private int _CounterChanges;
    /// <summary>
    /// An error-only summary identical to this one is not shown again until a summary with
    /// successful lines resets it.
    /// </summary>
    private string _LastErrorMessageShow;

    /// <summary>
    /// Counts step events and SyncOperationStep info events across all runs and all configurators.
    /// It is only ever increased.
    /// </summary>
    internal static int GlobalCounterChanges { get; private set; }

    private static readonly PTracer log = PTrace.getTracer(Symeza.Sync.Service.Const.NameSpaceForTrace,
      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Refresh binds the handlers before a run and unbinds them in a finally block, so a replaced
    /// synchronizer keeps no handlers pointing at this instance. A null argument does nothing.
    /// </summary>
    private void BindEventHandlerToSynchronizer(ISynchronizerEvents eventSync, bool bind)
    {
      if (eventSync != null)
      {
        if (bind)
        {
          eventSync.Finish += eventSync_Finish;
          eventSync.Exception += eventSync_Exception;
          eventSync.Error += eventSync_Error;
          eventSync.Start += eventSync_Start;
          eventSync.Step += eventSync_Step;
          eventSync.Info += eventSync_Info;
          eventSync.Progress += eventSync_Progress;
        }
        else
        {
          eventSync.Finish -= eventSync_Finish;
          eventSync.Exception -= eventSync_Exception;
          eventSync.Error -= eventSync_Error;
          eventSync.Start -= eventSync_Start;
          eventSync.Step -= eventSync_Step;
          eventSync.Info -= eventSync_Info;
          eventSync.Progress -= eventSync_Progress;
        }
      }
    }

    /// <summary>
    /// Skips an update for the same transfer that is not yet complete and comes within one second
    /// of the last one sent. Example: chunks of one transfer at 0.0 s, 0.4 s and 1.2 s are sent,
    /// skipped and sent. The final chunk, where the transferred bytes equal the size, is always
    /// sent, and so is a chunk with a new Id.
    /// </summary>
    private void eventSync_Progress(object sender, FileProgressEventArgs e)
    {
      if (e.Id == _LastId && e.Size != e.CountTransferedBytes && DateTime.Now <= _NextProgressTime)
        return;
      CallbackWrapper.Progress(_CallbackHandler, e);
      _NextProgressTime = DateTime.Now.AddSeconds(1);
      _LastId = e.Id;
    }

    /// <summary>
    /// An empty message is still forwarded for EndOfLife. Every info event, whatever its type,
    /// moves the icon to StartFinish.
    /// </summary>
    private void eventSync_Info(object sender, SynchronizeInformationEventArgs e)
    {
      if (!string.IsNullOrEmpty(e.Message) || e.InformationType == InformationType.EndOfLife)
        CallbackWrapper.ShowMessage(CallbackHandler, e.Message);
      if(e.InformationType == InformationType.SyncOperationStep)
        GlobalCounterChanges++;
      SetIconState(SynchronizeState.StartFinish);
    }


    /// <summary>
    /// Errors are suppressed while a stop is under way. The listed network, filesystem, scheme,
    /// version and access errors are sent with the final flag true and the Error icon; all other
    /// errors are sent with false and the Warning icon.
    /// </summary>
    private void eventSync_Error(object sender, SynchronizeErrorEventArgs e)
    {
      log.Info("EventSyncError", e);
      if (_StopOperationState == StopMode.None)
      {
        if (e.State == ResultError.NetworkException || e.State == ResultError.FileSystemError ||
            e.State == ResultError.DifferenceSchemeChange || e.State == ResultError.DifferentVersionUID ||
            e.State == ResultError.ProomAccessError)
        {
          CallbackWrapper.ShowErrorMessage(CallbackHandler, e.Message, e.ForceStop, true);
          SetIconState(SynchronizeState.Error);
        }
        else
        {
          CallbackWrapper.ShowErrorMessage(CallbackHandler, e.Message, e.ForceStop, false);
          SetIconState(SynchronizeState.Warning);
        }
      }
    }

    /// <summary>
    /// The last icon state sent to the client, used by SetIconState to send changes only.
    /// _stateBeforeStop keeps the state that was active just before a stopped state was entered.
    /// </summary>
    private SynchronizeState _currentState = SynchronizeState.Initialize;
    private SynchronizeState _stateBeforeStop = SynchronizeState.Initialize;
    /// <summary>
    /// Every access locks the list itself. eventSync_Step keeps it at no more than 500 entries.
    /// </summary>
    private readonly List<SyncOperationStep> TraceSteps = new List<SyncOperationStep>();


    /// <summary>
    /// A repeated state adds nothing. A changed state is added to the trace as its name, the
    /// previous state is remembered when entering a stopped state, and the client is told before
    /// _currentState is updated.
    /// </summary>
    private void SetIconState(SynchronizeState state)
    {
      if (state != _currentState)
      {
        lock (TraceSteps) TraceSteps.Add(new SyncOperationStep(null){StartTime = DateTime.Now, Message = state.ToString()});

        if (state.IsStoppedState())
          _stateBeforeStop = _currentState;
        else
          _CheckProjectSpacesAreAvailable = true;

        CallbackWrapper.SetIconState(CallbackHandler, state);
        _currentState = state;
      }
    }


    /// <summary>
    /// Stops the synchronizer without waiting, schedules the host to close, disposes the timer and
    /// drops the synchronizer.
    /// </summary>
    void IConfigurationService.CloseApplication()
    {
      using (var t = log.GetMethodTracer())
      {
        Stop(StopMode.Active);
        Close();
        Dispose();
        ResetSynchronizer();
        // Raised last: the run then ends the process, which must not happen while this call is
        // still stopping and closing the service.
        if (CloseIsInitiated != null)
          CloseIsInitiated();
      }
    }

    /// <summary>
    /// True from the first Refresh until a disconnect or CloseApplication resets the synchronizer.
    /// </summary>
    bool IConfigurationService.IsAlive()
    {
      return _Synchronizer != null;
    }

    /// <summary>
    /// Only one configurator may be connected at a time, so a second live one gets an
    /// InvalidOperationException. The result is the endpoint receive timeout in whole seconds; for
    /// example, a 10-minute timeout returns 600.
    /// </summary>
    int IConfigurationService.Register(string configurationFolder, string locale)
    {
      using (var t = log.GetMethodTracer(configurationFolder, locale))
      {
        // Mono never reports a closed callback channel, so a configurator that went away is
        // found by calling it.
        if (CallbackHandler != null && !CallbackIsAlive())
          communicationObject_Closed(this, EventArgs.Empty);
        if (CallbackHandler != null)
          throw new InvalidOperationException("A program is already connected");
        lock (_Locker)
        {
          // Messages.Culture is static, so it also sets the culture for every later Synchronizer,
          // which receives it in CreateSynchronizer. An unknown locale name throws here, before
          // anything is registered.
          Messages.Culture = new CultureInfo(locale);
          t.Trace("Culture is: ", Messages.Culture);
          CallbackHandler = OperationContext.Current.GetCallbackChannel<IConfigurationCallBack>();
          var comobj = CallbackHandler as ICommunicationObject;
          // A disconnect that the channel does report runs the same cleanup as a failed probe.
          comobj.Closed += communicationObject_Closed;
          // return the max alive time to the configurator
          var receiveTimeout = _ServiceHost.Description.Endpoints[0].Binding.ReceiveTimeout;
          // The first cycle starts about 2 s after registration through its own timer, whatever
          // the state of _Timer.
          StartInitialTimer();
          _ConfiguratorIsRegistered = true;
          return Convert.ToInt32(receiveTimeout.TotalSeconds);
        }
      }
    }

    /// <summary>
    /// A probe that sends an empty message to the client. Any exception, from a dead channel or
    /// otherwise, counts as not alive.
    /// </summary>
    private bool CallbackIsAlive()
    {
      try
      {
        CallbackHandler.ShowMessage(string.Empty, false);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// The timer disposes itself when it fires, so each registration creates and releases exactly
    /// one of these.
    /// </summary>
    private void StartInitialTimer()
    {
      System.Timers.Timer initialTimer = new System.Timers.Timer();
      initialTimer.AutoReset = false;
      initialTimer.Interval = 2000; /*2 seconds*/
      initialTimer.Elapsed += delegate(object sender, System.Timers.ElapsedEventArgs args)
      {
        initialTimer.Dispose();
        StartRefreshCycle();
      };
      initialTimer.Enabled = true;
    }

    /// <summary>
    /// Clearing the handler also resets the icon state. Disabling the timer and clearing
    /// _ConfiguratorIsRegistered keep StartTimer from rearming until the next Register.
    /// </summary>
    private void communicationObject_Closed(object sender, EventArgs e)
    {
      using (log.GetMethodTracer())
      {
        CallbackHandler = null;
        Stop(StopMode.Active);
        lock (_Locker)
        {
          _Timer.Enabled = false;
          ConfigurationServiceActive = false;
          _ConfiguratorIsRegistered = false;
          ResetSynchronizer();
        }
      }
    }

    /// <summary>
    /// Disposes the synchronizer and then the providers that belong to it.
    /// </summary>
    private void ResetSynchronizer()
    {
      if (_Synchronizer != null)
      {
        _Synchronizer.Dispose();
        _Synchronizer = null;
      }

      if (_Providers != null)
      {
        _Providers.Dispose();
      }
    }

    /// <summary>
    /// A shorter interval stops a running timer and restarts it with the new value. Example: with
    /// the timer at 120000 and running, StartTimer(2000) disables it, sets 2000 and enables it
    /// again. During a cycle it only stores the interval, and the cycle's finally block arms it.
    /// After Dispose, _Timer is null and the resulting exception is logged.
    /// </summary>
    private void StartTimer(int interval = TIMER_INTERVAL)
    {
      try
      {
        log.Info($"start timer: {interval}");
        if (_Timer.Interval > interval)
        {
          if (_Timer.Enabled)
            _Timer.Enabled = false;
        }

        if (_Timer.Interval != interval)
          _Timer.Interval = interval;
        if (_Timer.Enabled)
          return;
        if (_InTimer)
          return;
        if (_ConfiguratorIsRegistered)
        {
          _Timer.Enabled = true;
        }
      }
      catch (Exception e)
      {
        log.Error($"StartTimer({interval}). " + e.ToString());
      }
    }

    /// <summary>
    /// Returns false only when there is no synchronizer, and true otherwise, even if it was already
    /// running or Start failed. A stopped synchronizer also gets a refresh after 100 ms, and that
    /// short interval makes Refresh repeat its passes.
    /// </summary>
    bool IConfigurationService.Start(out string msg)
    {
      using (log.GetMethodTracer())
      {
        msg = string.Empty;
        if (_Synchronizer == null)
          return false;
        lock (_Locker)
        {
          if (_Synchronizer.IsStopped())
          {
            if (_Synchronizer.Start())
            {
              CallbackWrapper.ShowTraceMessage(CallbackHandler, Messages.ServiceStart, null);
              lock (TraceSteps) TraceSteps.Add(new SyncOperationStep(null) { Message = Messages.ServiceStart, StartTime = DateTime.Now });
              SetIconStartState();
            }
            StartTimer(100);
          }
          return true;
        }
      }
    }

    /// <summary>
    /// StopMode.Active only signals the synchronizer and returns. Other modes poll every second
    /// until it is inactive, which always waits at least once, and then show StopError or
    /// StopNormal. The mode goes back to None at the end, so errors are suppressed only for the
    /// duration of the stop.
    /// </summary>
    public void Stop(StopMode state)
    {
      using (var t = log.GetMethodTracer(state))
      {
        _StopOperationState = state;
        t.Trace("Set start flag to false");
        if (_Synchronizer != null)
        {
          CallbackWrapper.ShowTraceMessage(CallbackHandler, Messages.ServiceStopping, null);
          lock (TraceSteps) TraceSteps.Add(new SyncOperationStep(null) { Message = Messages.ServiceStopping, StartTime = DateTime.Now });
          _Synchronizer.Stop();
          if (state != StopMode.Active)
          {
            do
            {
              Thread.Sleep(1000);
            } while (_Synchronizer.IsActive());
            if (_StopOperationState == StopMode.Error)
              SetIconState(SynchronizeState.StopError);
            else if (_StopOperationState == StopMode.Normal)
              SetIconState(SynchronizeState.StopNormal);
          }
        }

        _StopOperationState = StopMode.None;
        CallbackWrapper.ShowTraceMessage(CallbackHandler, Messages.ServiceIsStopped, null);
        lock (TraceSteps) TraceSteps.Add(new SyncOperationStep(null) { Message = Messages.ServiceIsStopped, StartTime = DateTime.Now });
      }
    }

    /// <summary>
    /// The method is empty; the call itself is the point, as traffic on the channel within the
    /// receive timeout that Register returns.
    /// </summary>
    void IConfigurationService.KeepAlive()
    {
    }

    void IConfigurationService.SetProviders(List<ProviderDescription> providers)
    {
      
    }

    /// <summary>
    /// The trim starts once the list exceeds 500 entries. Example: at 501 entries, 501 - 400 = 101
    /// of the oldest are removed, leaving the newest 400.
    /// </summary>
    private void eventSync_Step(object sender, SyncOperationStep e)
    {
      if (_CounterChanges == 0)
      {
        SetIconState(SynchronizeState.Start);
      }
      lock (TraceSteps)
      {
        TraceSteps.Add(new SyncOperationStep(e.AccountName) { Message = e.Message, StartTime = e.StartTime, EndTime = e.EndTime });
        if (TraceSteps.Count > 500)
        {
          TraceSteps.RemoveRange(0, TraceSteps.Count - 400);
        }
      }
      CallbackWrapper.SetSyncItemState(CallbackHandler, e);
      GlobalCounterChanges++;
      _CounterChanges++;
    }

    /// <summary>
    /// Starting at -1 means the Start icon is set on the second step of a run rather than the
    /// first.
    /// </summary>
    private void eventSync_Start(object sender, EventArgs e)
    {
      _CounterChanges = -1;
      CallbackWrapper.SynchronizationStart(CallbackHandler);
    }

    /// <summary>
    /// Acts only when the icon is in a stopped state, and then clears the client's message text
    /// with an empty message.
    /// </summary>
    private void SetIconStartState()
    {
      if (_currentState.IsStoppedState())
      {
        SetIconState(SynchronizeState.Start);
        CallbackHandler.ShowMessage("", false);
      }
    }

    /// <summary>
    /// Exceptions are reported as forced-stop errors but set only the Warning icon.
    /// </summary>
    private void eventSync_Exception(object sender, SynchronizeExceptionArgs e)
    {
      CallbackWrapper.ShowErrorMessage(CallbackHandler, e.Exception.Message, true, false);
      SetIconState(SynchronizeState.Warning);
    }

    /// <summary>
    /// Builds up to twelve summary lines. Incoming changes (Provider2ToProvider1) come first and
    /// outgoing ones (Provider1ToProvider2, the UP texts) second. Each half covers delete, create,
    /// then content or rename, with directories before files. Any error line turns a StartFinish
    /// result into Warning. The icon and finish notice are sent even when the event has no steps.
    /// </summary>
    private void eventSync_Finish(object sender, SynchronizeOperationFinish e)
    {
      var stateToShown = e.State;
      if (e.Steps.FirstOrDefault() != null)
      {
        var hasErrorMessages = false;
        var hasOkMessages = false;
        // Picks the plural or singular text by count, records whether successful or error lines
        // occurred, and upgrades the state to show.
        Func<int, bool, string, string, string, string, string> addMsg = (cnt, state, msgOkN, msgOk1, msgErrorN, msgError1) =>
        {
          if (state)
          {
            hasOkMessages = true;
            return cnt > 1 ? msgOkN : msgOk1;
          }
          else
          {
            hasErrorMessages = true;
            if (stateToShown == SynchronizeState.StartFinish)
              stateToShown = SynchronizeState.Warning;
            return cnt > 1 ? msgErrorN : msgError1;
          }
        };

        var strBld = new StringBuilder();
        AddMessage(strBld, e, SynchronizeDirection.Provider2ToProvider1, ChangeType.Delete, FileSystemType.Directory,
          (count, state) => addMsg(count, state, Messages.DirectoryDeleteN, Messages.DirectoryDelete1,
            Messages.DirectoryDeleteNError, Messages.DirectoryDelete1Error));
        AddMessage(strBld, e, SynchronizeDirection.Provider2ToProvider1, ChangeType.Delete, FileSystemType.File,
          (count, state) => addMsg(count, state, Messages.FileDeleteN, Messages.FileDelete1,
            Messages.FileDeleteNError, Messages.FileDelete1Error));
        AddMessage(strBld, e, SynchronizeDirection.Provider2ToProvider1, ChangeType.Create, FileSystemType.Directory,
          (count, state) => addMsg(count, state, Messages.DirectoryCreateN, Messages.DirectoryCreate1,
            Messages.DirectoryCreateNError, Messages.DirectoryCreate1Error));
        AddMessage(strBld, e, SynchronizeDirection.Provider2ToProvider1, ChangeType.Create, FileSystemType.File,
          (count, state) => addMsg(count, state, Messages.FileCreateN, Messages.FileCreate1, Messages.FileCreateNError,
            Messages.FileCreate1Error));
        AddMessage(strBld, e, SynchronizeDirection.Provider2ToProvider1, ChangeType.Content | ChangeType.Rename, FileSystemType.Directory,
          (count, state) => addMsg(count, state, Messages.DirectoryChangeN, Messages.DirectoryChange1,
            Messages.DirectoryChangeNError, Messages.DirectoryChange1Error));
        AddMessage(strBld, e, SynchronizeDirection.Provider2ToProvider1, ChangeType.Content | ChangeType.Rename, FileSystemType.File,
          (count, state) => addMsg(count, state, Messages.FileChangeN, Messages.FileChange1, Messages.FileChangeNError,
            Messages.FileChange1Error));

        AddMessage(strBld, e, SynchronizeDirection.Provider1ToProvider2, ChangeType.Delete, FileSystemType.Directory,
          (count, state) => addMsg(count, state, Messages.DirectoryDeleteNUP, Messages.DirectoryDelete1UP,
            Messages.DirectoryDeleteNErrorUP, Messages.DirectoryDelete1ErrorUP));
        AddMessage(strBld, e, SynchronizeDirection.Provider1ToProvider2, ChangeType.Delete, FileSystemType.File,
          (count, state) => addMsg(count, state, Messages.FileDeleteNUP, Messages.FileDelete1UP,
            Messages.FileDeleteNErrorUP, Messages.FileDelete1ErrorUP));
        AddMessage(strBld, e, SynchronizeDirection.Provider1ToProvider2, ChangeType.Create, FileSystemType.Directory,
          (count, state) => addMsg(count, state, Messages.DirectoryCreateNUP, Messages.DirectoryCreate1UP,
            Messages.DirectoryCreateNErrorUP, Messages.DirectoryCreate1ErrorUP));
        AddMessage(strBld, e, SynchronizeDirection.Provider1ToProvider2, ChangeType.Create, FileSystemType.File,
          (count, state) => addMsg(count, state, Messages.FileCreateNUP, Messages.FileCreate1UP,
            Messages.FileCreateNErrorUP, Messages.FileCreate1ErrorUP));
        AddMessage(strBld, e, SynchronizeDirection.Provider1ToProvider2, ChangeType.Content | ChangeType.Rename, FileSystemType.Directory,
          (count, state) => addMsg(count, state, Messages.DirectoryChangeNUP, Messages.DirectoryChange1UP,
            Messages.DirectoryChangeNErrorUP, Messages.DirectoryChange1ErrorUP));
        AddMessage(strBld, e, SynchronizeDirection.Provider1ToProvider2, ChangeType.Content | ChangeType.Rename, FileSystemType.File,
          (count, state) => addMsg(count, state, Messages.FileChangeNUP, Messages.FileChange1UP,
            Messages.FileChangeNErrorUP, Messages.FileChange1ErrorUP));

        // Any successful line shows the summary and clears the remembered error text. An
        // error-only summary is shown only when it differs from the last one shown, so an
        // identical failure repeated every cycle is reported once.
        var showMessage = hasOkMessages;
        var messageToShow = strBld.ToString();
        if (!showMessage)
        {
          if (hasErrorMessages)
          {
            if (messageToShow != _LastErrorMessageShow)
            {
              showMessage = true;
              _LastErrorMessageShow = messageToShow;
            }
          }
        }
        else
        {
          _LastErrorMessageShow = string.Empty;
        }
        if (showMessage)
        {
          CallbackWrapper.ShowMessage(CallbackHandler, "");
          CallbackWrapper.ShowMessage(CallbackHandler, messageToShow);
        } 
      }
      SetIconState(stateToShown);
      CallbackWrapper.SynchronizationFinish(CallbackHandler);
    }

    /// <summary>
    /// Adds nothing when every counted step was cancelled. Error steps whose result contains
    /// "Cancel" are subtracted from the count and never reported. Example: 10 steps with 2
    /// cancelled and 3 failed gives a total of 8, a plural success line for 5 and a plural error
    /// line with arguments 3 and 8.
    /// </summary>
    void AddMessage(StringBuilder msg, SynchronizeOperationFinish e, SynchronizeDirection synchronizeDirection,
        ChangeType changeType, FileSystemType fileSystemType, Func<int, bool, string> getMessage)
    {
        var errorCount = 0;
        var cancelCount = 0;
        SyncOperationStep lastStep = null;
        SyncOperationStep lastError = null;
        var count = e.GetCount(synchronizeDirection, changeType, p =>
        {
            if (p.OperationState == SyncOperationState.Error)
            {
                if (p.Result.Contains("Cancel"))
                    cancelCount++;
                else
                {
                    errorCount++;
                    lastError = p;
                }
            }
            else
                lastStep = p;
        }, fileSystemType);
        count -= cancelCount;
        if (count > 0)
        {
            var total = count;
            count -= errorCount;
            // The texts name one item by path and name, or give counts and a path, and use up to
            // four placeholders, so the arguments follow that shape.
            if (count > 0)
                AddLineMessage(msg, count == 1
                    ? string.Format(getMessage(count, true), lastStep.Path, lastStep.FileName, lastStep.FileName, string.Empty)
                    : string.Format(getMessage(count, true), count, lastStep.Path, lastStep.Path, lastStep.FileName));
            if (errorCount > 0)
                AddLineMessage(msg, errorCount == 1
                    ? string.Format(getMessage(errorCount, false), lastError.Path, lastError.FileName, lastError.ResultMessage, lastError.ResultMessage)
                    : string.Format(getMessage(errorCount, false), errorCount, total, lastError.Path, lastError.ResultMessage));
        }
    }

    /// <summary>
    /// Null or empty text adds no line.
    /// </summary>
    void AddLineMessage(StringBuilder strBuilder, string message)
    {
      if (!string.IsNullOrEmpty(message))
        strBuilder.AppendLine(message);
    }

    #endregion

    /// <summary>
    /// Runs only while a configurator is registered and the icon is not stopped. It holds _Locker
    /// for the whole run, so Register, Start and a disconnect wait for it to finish.
    /// </summary>
    private void Refresh(SyncSettings syncSettings)
    {
      using (var t = log.GetMethodTracer())
      {
        lock (_Locker)
        {
          if (_ConfiguratorIsRegistered && !_currentState.IsStoppedState())
          {
            bool bindEventHandler = false;
            try
            {
              CreateSynchronizer(syncSettings);
              if (_Synchronizer != null)
              {
                if (!_Synchronizer.CanRun())
                  return;
                BindEventHandlerToSynchronizer(_Synchronizer, true);
                bindEventHandler = true;
                try
                {
                  CallbackWrapper.ShowTraceMessage(CallbackHandler, Messages.SynchronizationStart, syncSettings.Name);
                  lock (TraceSteps) TraceSteps.Add(new SyncOperationStep(syncSettings.Name)
                    { Message = Messages.SynchronizationStart, StartTime = DateTime.Now });
                  // Each pass asks for a repeat only while the timer interval is shorter than 120
                  // s. Synchronize may set repeatSync to run another pass, and a failed provider
                  // refresh ends the loop.
                  bool repeatSync = true;
                  while (repeatSync)
                  {
                    repeatSync = _Timer.Interval < TIMER_INTERVAL;
                    if (_Synchronizer.RefreshAllProvider(repeatSync))
                    {
                      _Synchronizer.Synchronize(out repeatSync);
                    }
                    else
                    {
                      repeatSync = false;
                    }
                  }
                }
                finally
                {
                  CallbackWrapper.ShowTraceMessage(CallbackHandler, Messages.SynchronizationFinished,
                    syncSettings.Name);
                  lock (TraceSteps) TraceSteps.Add(new SyncOperationStep(syncSettings.Name)
                    { Message = Messages.SynchronizationFinished, StartTime = DateTime.Now });
                }
              }
              else
              {
                t.Trace("No synchronizer created");
              }
            }
            finally
            {
              if (bindEventHandler)
              {
                BindEventHandlerToSynchronizer(_Synchronizer, false);
              }
            }
          }
          else
          {
            t.Trace("Started is false");
          }
        }
      }
    }

    /// <summary>
    /// Creates a fresh synchronizer on each Refresh and disposes the old one and its providers
    /// after the new one exists. The new synchronizer loads its providers from the settings, and
    /// each provider is then initialized and given this instance.
    /// </summary>
    private void CreateSynchronizer(SyncSettings syncSettings)
    {
      using (var t = log.GetMethodTracer())
      {
        t.Trace("Create Synchronizer");
        var previous = _Synchronizer;
        _Synchronizer = new Synchronizer(syncSettings, Messages.Culture, _proomSyncDataService, DataAccessFactory);
        // A Stop that reached the previous synchronizer, or is still under way, holds for this one.
        if ((previous?.IsStopped() ?? false) || _StopOperationState != StopMode.None)
          _Synchronizer.Stop();
        previous?.Providers?.Dispose();
        previous?.Dispose();
        _Synchronizer.LoadProviders(syncSettings);

        InitProviders();
      }
    }

    private IProomService GetProomService()
    {
      return _Providers?[ProviderType.RemoteFilesystem] as IProomService;
    }

    private void InitProviders()
    {
      using (log.GetMethodTracer())
      {
        foreach (var provider in _Providers)
        {
          provider.Init();
          provider.SetCallbackToConfigurator(this);
        }
      }
    }

    /// <summary>
    /// Returns null when no configurator is connected.
    /// </summary>
    internal IConfigurationCallBack GetCallback()
    {
      return _CallbackHandler;
    }

    /// <summary>
    /// Returns at once. The host closes about three seconds later on a background thread.
    /// </summary>
    internal void Close()
    {
      if(_shutdownInitiated)
        return;
      if (_ServiceHost != null)
      {
        // A background thread: the process ends with the run and takes the host with it. Under
        // Mono, the end of the process waiting for this thread could stall for up to a minute.
        new Thread(() =>
        {
          Thread.Sleep(3000);
          _ServiceHost.Close();
          _ServiceHost = null;
        }) { IsBackground = true }.Start();
      }
    }

    /// <summary>
    /// A failure is only traced and leaves _ServiceHost null.
    /// </summary>
    private void StartWcfConfigurationHost()
    {
      using (var t = log.GetMethodTracer())
      {
        try
        {
          _ServiceHost = Host.OpenConfigurationHost(this);
        }
        catch (Exception ex)
        {
          t.TraceException(ex);
        }
      }
    }
    

    /// <summary>
    /// Disposes only the timer, and any later StartTimer call fails and is logged. The synchronizer
    /// is released separately by ResetSynchronizer.
    /// </summary>
    public void Dispose()
    {
      if (_Timer != null)
      {
        _Timer.Dispose();
        _Timer = null;
      }
    }

    private void _Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      StartRefreshCycle();
    }

    /// <summary>
    /// A second launch, such as the initial timer firing during a timer-started cycle, returns
    /// before the try block, so it leaves the rearming to the running cycle.
    /// </summary>
    private void StartRefreshCycle()
    {
      _Timer.Enabled = false;
      Thread thread = new Thread(() =>
      {
        lock (_InTimerLock)
        {
          if (_InTimer)
            return;
          _InTimer = true;
        }
        using (var t = log.GetMethodTracer())
        {
          try
          {
            try
            {
              if (!_currentState.IsStoppedState())
              {
                _proomSyncDataService = DataAccessFactory.GetProomSyncDataService();
                var settings = SyncSettings.Load(_proomSyncDataService, t, DataAccessFactory.GetRegistryHandler());
                // Returning here still runs the finally block, so missing settings only delay the
                // next attempt by the normal interval.
                if (!settings.Any())
                {
                  t.Trace("Configuration is not found");
                  return;
                }
                foreach (var sync in settings)
                {
                  try
                  {
                    // Each setting is refreshed on its own, and an exception in one is reported to
                    // the client while the remaining settings still run.
                    Refresh(sync);
                  }
                  catch (Exception ex)
                  {
                    CallbackWrapper.ShowException(CallbackHandler, ex);
                    t.TraceException(ex);
                  }

                }
              }
            }
            catch (Exception ex)
            {
              CallbackWrapper.ShowException(CallbackHandler, ex);
              t.TraceException(ex);
            }
          }
          finally
          {
            // _InTimer is cleared before StartTimer runs, because StartTimer will not arm the
            // timer while it is set.
            lock (_InTimerLock)
            {
              _InTimer = false;
              if (_ForceRefreshAgain)
              {
                _ForceRefreshAgain = false;
                StartTimer(2000);
              }
              else
              {
                StartTimer();
              }
            }
          }
        }
      });
      ConfigurationServiceActive = true;
      thread.Start();
    }
  }

  #region IPC

  /// <summary>
  /// The server registers a named IPC channel and a singleton IPCMessage. A client maps the type to
  /// that URL, so a new IPCMessage becomes a proxy and Execute runs in the server process.
  /// </summary>
  public class IPCModule
  {
    /// <summary>
    /// Mono refuses a secured IPC channel, so security is asked for on Windows only.
    /// </summary>
    private static bool EnsureSecurity => Environment.OSVersion.Platform == PlatformID.Win32NT;

    public static void StartIPCServer()
    {
      IpcChannel channel = new IpcChannel("localhost:9090");
      ChannelServices.RegisterChannel(channel, EnsureSecurity);
      RemotingConfiguration.RegisterWellKnownServiceType(typeof(IPCMessage), "IPCMessage.rem", WellKnownObjectMode.Singleton);
    }

    public static void StartIPCClientAndSendMessage()
    {
      IpcChannel channel = new IpcChannel();
      ChannelServices.RegisterChannel(channel, EnsureSecurity);

      WellKnownClientTypeEntry wellKnownClient = new WellKnownClientTypeEntry(typeof(IPCMessage), "ipc://localhost:9090/IPCMessage.rem");

      RemotingConfiguration.RegisterWellKnownClientType(wellKnownClient);

      IPCMessage ipcMessage = new IPCMessage();
      ipcMessage.Execute();
    }

    public static void ConfigureIPCMessage(Synchronization synchronization)
    {
      IPCMessage.SetSynchronization(synchronization);
    }

    public class IPCMessage : MarshalByRefObject
    {
      /// <summary>
      /// Static, so the singleton that remoting creates sees the value set by ConfigureIPCMessage.
      /// While it is null, Execute does nothing.
      /// </summary>
      private static Synchronization Synchronization { get; set; }

      public static void SetSynchronization(Synchronization synchronization)
      {
        Synchronization = synchronization;
      }

      public void Execute()
      {
        if (Synchronization != null)
        {
          Synchronization.ProcessAnotherAttemptToStartSyncApp();
        }
      }
    }
  }
  #endregion
}
