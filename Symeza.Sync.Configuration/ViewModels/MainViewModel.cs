using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.LocalResources;
using Symeza.Sync.Configuration.ViewModel;
using Symeza.Sync.Configuration.ViewModels.Collections;
using Symeza.ViewModel;

namespace Symeza.Sync.Configuration.ViewModels
{
    /// <summary>
    /// The configurator's model for its whole run: the connection to the service, the tray icon's
    /// state and menu, and the lists of the status window (its view). The service's callbacks
    /// arrive on WCF threads and are handed to the UI thread it was created on.
    /// </summary>
    public class MainViewModel : ApplicationViewModel<ISynchronizeProcessView>
    {
        private readonly SynchronizationContext _UiContext = SynchronizationContext.Current;
        private readonly ContextMenuItem _PauseItem;
        private SynchronizeState _State = SynchronizeState.Initialize;
        private string _ToolTip;
        private string _Summary;
        private ProvidersToDoList _ToDoList;
        private ErrorList _Errors;
        private OperationStepsList _History;

        public MainViewModel(ISynchronizeProcessView view) : base(view)
        {
            // Both wait for the service (a stop waits for the running synchronisation): worker thread.
            ResetErrorsCommand = new AsyncCommand(() => Task.Run(ResetErrors), null, ShowException);
            _PauseItem = new ContextMenuItem { Name = MainWindowRes.MenuPause, IsCheckable = true, Command = new AsyncCommand(() => Task.Run(PauseOrResume), null, ShowException) };
            ContextMenuItems.Add(new ContextMenuItem { Name = MainWindowRes.MenuOpenFolder, Command = new RelayCommand(o => OpenFolder()) });
            ContextMenuItems.Add(new ContextMenuItem { Name = MainWindowRes.MenuStatus, Command = new RelayCommand(o => ShowStatus?.Invoke()) });
            ContextMenuItems.Add(new ContextMenuItem { Name = MainWindowRes.MenuSettings, Command = new RelayCommand(o => ShowSettings?.Invoke()) });
            ContextMenuItems.Add(ContextMenuItem.CreateSeparator());
            ContextMenuItems.Add(_PauseItem);
            ContextMenuItems.Add(new ContextMenuItem { Name = MainWindowRes.MenuResetErrors, Command = ResetErrorsCommand });
            ContextMenuItems.Add(ContextMenuItem.CreateSeparator());
            ContextMenuItems.Add(new ContextMenuItem { Name = MainWindowRes.MenuExit, Command = CloseCommand });

            NotificationService.ServiceStateChangedEvent += (s, e) => Post(() => State = e.State);
            NotificationService.SynchronizationFinishedEvent += (s, e) => LoadAsync();
            NotificationService.SyncStateForItemChangedEvent += (s, e) => Post(() => ToDoList?.ChangeItemState(e));
            NotificationService.ProgressChangedEvent += (s, e) => Post(() =>
            {
                if (e != null)
                    ToDoList?.ChangeItemProgress(e);
            });
            NotificationService.ProcessAnotherAttemptToStartSyncAppEvent += (s, e) => Post(() => ShowStatus?.Invoke());
            NotificationService.MessageEvent += (s, e) => Post(() => ShowMessage(e));
            OnDataLoaded += (s, e) => Post(() => View?.OnDataLoaded());
        }

        /// <summary>
        /// Brings the status window up (set by the application).
        /// </summary>
        public Action ShowStatus { get; set; }

        /// <summary>
        /// Opens the settings window (set by the application).
        /// </summary>
        public Action ShowSettings { get; set; }

        public ObservableCollection<ContextMenuItem> ContextMenuItems { get; } = new ObservableCollection<ContextMenuItem>();

        public ICommand ResetErrorsCommand { get; }

        public SynchronizeState State
        {
            get { return _State; }
            private set
            {
                _State = value;
                _PauseItem.IsChecked = value.IsStoppedState();
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// The tray icon's text: the service's last trace or tooltip message.
        /// </summary>
        public string ToolTip
        {
            get { return _ToolTip; }
            private set
            {
                _ToolTip = value;
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        public string Summary
        {
            get { return _Summary; }
            private set
            {
                _Summary = value;
                OnPropertyChanged(nameof(Summary));
            }
        }

        public ProvidersToDoList ToDoList
        {
            get { return _ToDoList; }
            private set
            {
                _ToDoList = value;
                OnPropertyChanged(nameof(ToDoList));
            }
        }

        public ErrorList Errors
        {
            get { return _Errors; }
            private set
            {
                _Errors = value;
                OnPropertyChanged(nameof(Errors));
            }
        }

        public OperationStepsList History
        {
            get { return _History; }
            private set
            {
                _History = value;
                OnPropertyChanged(nameof(History));
            }
        }

        /// <summary>
        /// Opens the local databases and connects to the service (Register, then pings); false
        /// when the service does not answer.
        /// </summary>
        public bool Connect()
        {
            InitDataAccess();
            return ServiceClient != null;
        }

        /// <summary>
        /// Reads the pending transfers and the errors from the local databases and the history
        /// from the service (worker thread); the lists are replaced on the UI thread.
        /// </summary>
        protected override Task<bool> LoadData()
        {
            InitDataAccess();
            var query = GetQuery();
            if (query == null)
                return Task.FromResult(false);
            // Uploads and downloads; an item changed on both sides is listed by both providers.
            var toDo = query.GetFileOperations(0, true).Concat(query.GetFileOperations(1, true))
                .GroupBy(o => o.Id).Select(g => g.First()).ToList();
            var errors = query.GetFileOperationsWithErrors();
            var history = ServiceClient?.GetTraceHistory() ?? new List<SyncOperationStep>();
            Post(() =>
            {
                if (ToDoList == null)
                    ToDoList = new ProvidersToDoList(toDo, OnSummaryChanged);
                else
                    ToDoList.Merge(toDo);
                var errorList = new ErrorList();
                errors.ForEach(errorList.Add);
                Errors = errorList;
                History = new OperationStepsList(history);
            });
            return Task.FromResult(true);
        }

        private void OnSummaryChanged(int count, long size)
        {
            Summary = string.Format(MainWindowRes.TransferSummary, count, size / 1024);
        }

        private void ShowMessage(MessageEventArgs e)
        {
            if (e.MessageType == MessageEventArgs.TypeOfMessage.Trace || e.TooltipMessageOnly)
                ToolTip = e.Message;
            else if (e.MessageType == MessageEventArgs.TypeOfMessage.Error)
                View?.ShowError(PRODUCTNAME, e.Message);
            else if (!string.IsNullOrEmpty(e.Message))
                View?.ShowInfo(PRODUCTNAME, e.Message);
        }

        private void PauseOrResume()
        {
            var service = ServiceClient;
            if (service == null)
                return;
            if (!State.IsStoppedState())
            {
                service.Stop(StopMode.Normal);
                return;
            }
            string message;
            service.Start(out message);
            if (!string.IsNullOrEmpty(message))
                Post(() => View?.ShowInfo(PRODUCTNAME, message));
        }

        private void ShowException(Exception e)
        {
            log.TraceException(e);
            Post(() => View?.ShowError(PRODUCTNAME, e.Message));
        }

        private void ResetErrors()
        {
            ServiceClient?.ResetErrors();
            LoadAsync();
        }

        private static void OpenFolder()
        {
            var rootFolder = App.DataAccessFactory.GetRegistryHandler().GetRootFolder();
            if (!string.IsNullOrEmpty(rootFolder))
                Process.Start(rootFolder);
        }

        /// <summary>
        /// Exit: the service is told to close before the application ends.
        /// </summary>
        protected override void OnRequestClose()
        {
            try
            {
                ServiceClient?.CloseApplication();
            }
            catch (Exception e)
            {
                log.TraceException(e);
            }
            base.OnRequestClose();
        }

        private void Post(Action action)
        {
            if (_UiContext == null)
                action();
            else
                _UiContext.Post(o => action(), null);
        }
    }
}
