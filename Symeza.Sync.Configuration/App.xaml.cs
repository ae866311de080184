using System;
using System.Windows;
using Symeza.ProSystem.Trace;
using Symeza.Sync.Configuration.LocalResources;
using Symeza.Sync.Configuration.Services;
using Symeza.Sync.Configuration.ViewModels;
using Symeza.Sync.Configuration.ViewModels.Service;
using Symeza.Sync.Configuration.Views;
using Symeza.Sync.DataAccess;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.ViewModel;

namespace Symeza.Sync.Configuration
{
    /// <summary>
    /// The configurator's start and composition root. Without a root folder or an account the
    /// first-run wizard comes first; then the main model connects to the service, and the status
    /// window (hidden) carries the tray icon.
    /// </summary>
    public partial class App : Application
    {
        private static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, typeof(App));

        public static IDataAccessFactory DataAccessFactory { get; } = new DataAccessFactory();

        private readonly DialogService _DialogService = new DialogService();
        private readonly RootFolderService _RootFolderService = new RootFolderService();
        private readonly ProomApiService _ProomApiService = new ProomApiService();
        private readonly WindowCreationManager _WindowCreationManager = new WindowCreationManager();
        private MainViewModel _MainViewModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            RelayCommand.GlobalHandleException = HandleException;
            if (!IsConfigured() && !RunInitialConfiguration())
            {
                CloseService();
                Shutdown();
                return;
            }

            var statusWindow = new StatusWindow();
            _MainViewModel = new MainViewModel(statusWindow)
            {
                ShowStatus = statusWindow.ShowAndActivate,
                ShowSettings = ShowSettings
            };
            _MainViewModel.RequestClose += (s, a) => Shutdown();
            statusWindow.DataContext = _MainViewModel;
            if (!_MainViewModel.Connect())
            {
                _DialogService.ShowMessage(MainWindowRes.ServiceNotReachable, MessageBoxImage.Error);
                Shutdown();
                return;
            }
            _MainViewModel.LoadAsync();
        }

        /// <summary>
        /// A root folder and at least one account. The database's move to several accounts
        /// (version 4) turned the single account into "DefaultAccount": its files move into that
        /// account's folder once, when the upgrade ran now.
        /// </summary>
        private bool IsConfigured()
        {
            if (string.IsNullOrEmpty(DataAccessFactory.GetRegistryHandler().GetRootFolder()))
                return false;
            var proomSyncDataService = DataAccessFactory.GetProomSyncDataService();
            var upgradedTo = proomSyncDataService.CheckDb();
            var accessInfos = proomSyncDataService.GetAccessInfos();
            if (upgradedTo == 4 && accessInfos.Count > 0)
                _RootFolderService.MoveFilesToDefaultAccountFolder();
            return accessInfos.Count > 0;
        }

        private bool RunInitialConfiguration()
        {
            var window = new InitialConfigurationWindow();
            window.DataContext = new InitialConfigurationViewModel(DataAccessFactory.GetRegistryHandler(), _RootFolderService,
                _DialogService, _ProomApiService, DataAccessFactory, window, log);
            return window.ShowDialog() == true;
        }

        /// <summary>
        /// Tells the service that started this program to close (it waits for a configured
        /// configurator).
        /// </summary>
        private static void CloseService()
        {
            try
            {
                (Client.ConfigurationService ?? Client.GetServiceClientConfiguration(CallbackHandler.GetInstance(), null)).CloseApplication();
            }
            catch (Exception e)
            {
                log.TraceException(e);
            }
        }

        private void ShowSettings()
        {
            _WindowCreationManager.ShowWindow("Settings", () =>
            {
                var viewModel = new SettingsWindowViewModel(DataAccessFactory, _RootFolderService, _DialogService, _ProomApiService, log);
                var window = new SettingsWindow { DataContext = viewModel };
                viewModel.Window = window;
                viewModel.Init();
                window.Closed += (s, e) =>
                {
                    if (viewModel.IsConfigurationChanged)
                        _MainViewModel.LoadAsync();
                };
                return window;
            });
        }

        private bool HandleException(Exception e)
        {
            log.TraceException(e);
            _DialogService.ShowMessage(e.Message, MessageBoxImage.Error);
            return true;
        }
    }
}
