/*
 * Base for window view models. It loads data on a background task, opens the data services for the
 * current root folder, and builds and caches a synchronizer query for each database folder. It
 * also supplies the close commands and connects to the configuration service with retries, keeping
 * the link alive with a ping timer. InitDataAccess must have created the data services before
 * GetQuery or ServiceClient is used, since both read the synchronizer data service. Disposal stops
 * the ping timer.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Symeza.ProSystem.Trace;
using Symeza.Sync.Configuration.LocalResources;
using Symeza.Sync.Configuration.Presentation;
using Symeza.Sync.Configuration.Properties;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.IO;
using Symeza.ViewModel;

namespace Symeza.Sync.Configuration.ViewModels
{
    public abstract class ApplicationViewModel<TView> : ViewModelBase<TView> where TView : IView
    {
        protected static readonly PTracer log =
            PTrace.getTracer(Const.NameSpaceForTrace, MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Being static in a generic class, this field is set once for each closed TView type, each
        /// time from CallbackHandler.GetInstance().
        /// </summary>
        private static CallbackHandler _CallbackHandler = CallbackHandler.GetInstance();
        private ISynchronizerDataService _synchronizerDataService = null;
        protected IProomSyncDataService _proomSyncDataService;
        private string _rootFolder;
        private ISynchronizerQuery _Query;
        private string _DatabaseFolder = string.Empty;
        public string PRODUCTNAME { get; } = MainWindowRes.Productname;

        protected ApplicationViewModel(TView view) : base(view)
        {
        }

        public Task LoadAsync()
        {
            // Runs LoadData on the thread pool, so OnDataLoaded is raised off the calling thread.
            // Any exception, including one from an event handler, is traced and swallowed, so the
            // returned task still completes and OnDataLoaded is not raised after a failed load.
            return Task.Run(async () =>
            {
                try
                {
                    await LoadData();
                    OnDataLoaded?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    log.TraceException(e);
                }
            });
        }

        protected void InitDataAccess()
        {
            var rootFolder = App.DataAccessFactory.GetRegistryHandler().GetRootFolder();
            // Keeps the existing services while the root folder is unchanged and both services
            // exist.
            if (_rootFolder == rootFolder && _proomSyncDataService != null && _synchronizerDataService != null)
                return;
            // With an empty root folder nothing is created, and any services from an earlier call
            // are kept.
            if (!string.IsNullOrEmpty(rootFolder))
            {
                _synchronizerDataService = App.DataAccessFactory.GetSynchronizerDataService();
                _synchronizerDataService.CheckDb();
                _proomSyncDataService = App.DataAccessFactory.GetProomSyncDataService();
                _proomSyncDataService.CheckDb();
                // The folder is recorded last, so if CheckDb throws, the next call sees a
                // different folder and builds the services again.
                _rootFolder = rootFolder;
            }
        }
        protected ISynchronizerQuery GetQuery()
        {
            // Needs InitDataAccess to have created the synchronizer data service first.
            var databaseFolder = _synchronizerDataService.DataBaseFullFolder;
            // A change of database folder drops the cached query, so it is rebuilt against the new
            // database.
            if (databaseFolder != _DatabaseFolder)
                _Query = null;
            if (_Query == null)
            {
                SyncSettings settings;
                using (var methodTracer = log.GetMethodTracer())
                    SyncSettings.Load(_proomSyncDataService, methodTracer, App.DataAccessFactory.GetRegistryHandler(), out settings);
                // When settings cannot be loaded, nothing is cached and the next call tries again.
                if (settings == null)
                    return null;
                DataProvidersContainer providers =
                    ProviderFactory.LoadProviderWithInit(settings, _proomSyncDataService, App.DataAccessFactory);
                _Query = SynchronizerQuery.Create(providers, _synchronizerDataService, _proomSyncDataService);
                _DatabaseFolder = databaseFolder;
            }
            return _Query;
        }


        public bool IsFileInUse(string filename)
        {
            try
            {
                // Opening for read and write with no sharing fails while another handle is open.
                // Any exception, including a missing file or denied access, makes the method
                // report the file as in use.
                using (var fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }

                return false;
            }
            catch
            {
            }

            return true;
        }

        private RelayCommand _CloseWindowCommand;

        public ICommand CloseWindowCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_CloseWindowCommand == null)
                    _CloseWindowCommand = new RelayCommand(CloseWindowExecute);

                return _CloseWindowCommand;
            }
        }

        protected CallbackHandler NotificationService => _CallbackHandler;

        private void CloseWindowExecute(object o)
        {
            var window = o as Window;
            // Settings are saved even when the parameter is not a Window.
            Settings.Default.Save();
            if (window != null)
            {
                // IsThreadModal is true while a modal dialog loop is running on this thread.
                if (ComponentDispatcher.IsThreadModal)
                {
                    //This window needs to be closed with dialogResult
                    window.DialogResult = false;
                }
                else
                {
                    window.Close();
                }
            }
        }

        private RelayCommand _CloseCommand;

        public ICommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                    _CloseCommand = new RelayCommand(param => { OnRequestClose(); });

                return _CloseCommand;
            }
        }

        public event EventHandler RequestClose;

        protected virtual void OnRequestClose()
        {
            using (log.GetMethodTracer())
            {
                // Copying the delegate first means an unsubscribe between the check and the call
                // cannot leave a null handler.
                var handler = RequestClose;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Number of connection attempts made by ConnectToService.
        /// </summary>
        internal int _MaxCounter = 5;
        internal Timer PingTimer;
        private int _ServiceTimeout;

        internal IConfigurationService ServiceClient
        {
            // Every read goes through ConnectToService, which reuses a current client or
            // reconnects; the setter ignores its value.
            get { return ConnectToService(Closed); }

            set { }
        }

        internal int ServiceTimeout
        {
            get { return _ServiceTimeout; }
        }

        protected virtual void Closed()
        {
            log.Info("closed");
            DisposePingTimer();
        }

        private void DisposePingTimer()
        {
            if(PingTimer != null)
            {
                PingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                PingTimer.Dispose();
                PingTimer = null;
            }
        }

        private IConfigurationService ConnectToService( Action closed)
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer())
            {
                // A client that already exists is returned without registering again or starting
                // another ping timer.
                IConfigurationService serviceClient = Client.ConfigurationService;
                if (serviceClient != null)
                {
                    methodTracer.TraceEnd("return service");
                    return serviceClient;
                }

                // Up to _MaxCounter attempts, with a 500 ms wait after each failed one except the
                // last. If the client comes back null without an exception, the next attempt
                // follows at once.
                for (int i = 0; i < _MaxCounter; i++)
                {
                    try
                    {
                        serviceClient = Client.GetServiceClientConfiguration(_CallbackHandler, closed);
                        if (serviceClient != null)
                        {
                            var databasepath = _synchronizerDataService.DataBaseFullFolder;
                            // Registers with the database folder and the UI culture name; the
                            // returned timeout sets the ping period.
                            _ServiceTimeout = serviceClient.Register(databasepath, Thread.CurrentThread.CurrentUICulture.Name);
                            // The timeout is taken as seconds and the ping fires two seconds
                            // early, in milliseconds: a timeout of 30 gives a ping every 28000 ms.
                            var pingPeriod = (_ServiceTimeout - 2) * 1000;
                            PingTimer = new System.Threading.Timer(PingService, null,pingPeriod,pingPeriod);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        methodTracer.TraceException(ex);
                        // Cleared so a partly set up client is not returned after a failed
                        // attempt.
                        serviceClient = null;
                        if (i + 1 < _MaxCounter)
                        {
                            methodTracer.Trace("We wait for 500ms");
                            Thread.Sleep(500);
                        }
                    }
                }

                methodTracer.TraceEnd(serviceClient!=null);
                return serviceClient;
            }
        }

        private void PingService(object state)
        {
            using (PTracer.MethodTracer methodTracer = log.GetMethodTracer(state))
            {

                try
                {
                    // Runs on a timer thread. Going through ServiceClient means a ping can
                    // reconnect when no client is current, and exceptions are traced so they do
                    // not escape the timer callback.
                    ServiceClient.KeepAlive();
                }
                catch (Exception e)
                {
                    methodTracer.TraceException(e);
                }
            }
        }

        protected override void OnDispose()
        {
            using (log.GetMethodTracer())
            {
                // Stops further pings once the view model is disposed.
                DisposePingTimer();

            }
        }

        public event EventHandler<EventArgs> OnDataLoaded;
        /// <summary>
        /// The default loads nothing; derived view models override it to supply the work that
        /// LoadAsync runs.
        /// </summary>
        protected virtual Task<bool> LoadData()
        {
            return Task.FromResult(true);
        }
    }
}
