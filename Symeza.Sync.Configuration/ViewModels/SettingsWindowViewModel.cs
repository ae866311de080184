/*
 * Backs the settings window, which lists the stored accounts with their connection state and lets
 * the user add, edit or delete an account, change the root folder and edit the project spaces of
 * the selected account. Init reloads the list on a BackgroundWorker, decrypting each password and
 * querying project spaces, and an account that fails to load is shown as not connected. Adding,
 * editing or deleting an account, or saving project spaces, sets IsConfigurationChanged and calls
 * Init. A root-folder change clears the three data services that are created on first use. The
 * account commands stay disabled while the project-space control reports unsaved changes.
 */
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Helpers;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.ProSystem.Trace;
using Prism.Commands;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.Proom;
using Symeza.Sync.Presentation.Resources;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Symeza.Sync.Configuration.ViewModels
{
    class SettingsWindowViewModel : BaseViewModel
    {
        private readonly IDataAccessFactory _dataAccessFactory;
        private readonly IRootFolderService _rootFolderService;
        private readonly IDialogService _dialogService;
        private readonly IProomApiService _proomApiService;
        /// <summary>
        /// Holds the raw records from the last load. Add and Edit pass them to the connection
        /// dialog.
        /// </summary>
        private IReadOnlyCollection<AccessInfo> _accessInfos;
        private readonly PTracer _tracer;
        public RootFolderControlViewModel RootFolderModel { get; }
        public ProjectspaceControlViewModel ProjectspaceControlViewModel { get; }

        public ObservableCollection<AccessInfoViewModel> AccessInfos { get; } = new ObservableCollection<AccessInfoViewModel>();

        /// <summary>
        /// The initial wizard also uses this as the starting file-size limit.
        /// </summary>
        public const int DefaultMaxSyncFileSize = 10;

        public SettingsWindowViewModel(
          IDataAccessFactory dataAccessFactory,
          IRootFolderService rootFolderService,
          IDialogService dialogService,
          IProomApiService proomApiService,
          PTracer tracer)
        {
            _dataAccessFactory = dataAccessFactory;
            _rootFolderService = rootFolderService;
            _dialogService = dialogService;
            _proomApiService = proomApiService;
            _tracer = tracer;
            RootFolderModel = new RootFolderControlViewModel(dataAccessFactory.GetRegistryHandler(), rootFolderService, dialogService, tracer);
            // The cached services are nulled so that the next access creates them again from the
            // factory.
            RootFolderModel.RootFolderChanged += () =>
            {
                IsConfigurationChanged = true;
                _proomSyncDataService = null;
                _synchronizerDataService = null;
                _fileSyncDataService = null;
            };
            ProjectspaceControlViewModel= new ProjectspaceControlViewModel(_dataAccessFactory, false);
            ProjectspaceControlViewModel.Saved += () =>
            {
                IsConfigurationChanged = true;
                Init();
            };
            // Mirrors the child's IsBusy and HasChanges flags, so the window and the account
            // commands follow the project-space editor.
            ProjectspaceControlViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "IsBusy")
                {
                    IsBusy = ProjectspaceControlViewModel.IsBusy;
                }
                if (args.PropertyName == "HasChanges")
                {
                    HasChanges = ProjectspaceControlViewModel.HasChanges;
                }
            };
            // Adding, editing and deleting are blocked while project-space edits are unsaved.
            AddCommand = new DelegateCommand(Add, () => !HasChanges);
            EditCommand = new DelegateCommand(Edit, ()=>SelectedAccessInfo != null && !HasChanges);
            DeleteCommand = new AsyncCommand(Delete, () => SelectedAccessInfo != null && !HasChanges);
        }

        private bool _hasChanges;
        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            set
            {
                _hasChanges = value;
                OnPropertyChanged("HasChanges");
                AddCommand.RaiseCanExecuteChanged();
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        public Window Window { get; set; }

        private async Task Delete()
        {
            // If the user declines, the method returns before IsBusy is set.
            if (!_dialogService.Prompt($"Delete account {SelectedAccessInfo.Name}?"))
            {
                return;
            }

            // The later Init call sets IsBusy back to false when its load completes.
            IsBusy = true;

            await Task.Run(() =>
            {
                // The account is removed from the three data stores and its folder is deleted, in
                // that order. The first exception is logged and skips the remaining deletions, but
                // the list is still marked changed and reloaded.
                try
                {
                    ProomSyncDataService.DeleteAccessInfo(SelectedAccessInfo.Id);
                    SynchronizerDataService.DeleteAccessInfo(SelectedAccessInfo.Id);
                    FileSyncDataService.DeleteAccessInfo(SelectedAccessInfo.Id);
                    _rootFolderService.DeleteFolder(SelectedAccessInfo.Name);
                }
                catch (Exception ex)
                {
                    _tracer.Error(ex.Message);
                }
            });
            IsConfigurationChanged = true;
            Init();
        }
        private void Edit()
        {
            // A null result means the dialog saved nothing, so no reload happens.
            var accessInfo = _dialogService.EditConnection(_proomApiService, _dataAccessFactory, SelectedAccessInfo, _accessInfos, Window);
            if (accessInfo != null)
            {
                IsConfigurationChanged = true;
                Init();
            }
        }

        public string FolderGroupName => Messages.Folder;

        public DelegateCommand AddCommand { get; }
        public DelegateCommand EditCommand { get; }
        public AsyncCommand DeleteCommand { get; }
        private void Add()
        {
            // A new, empty account view model is passed, so the same dialog is used to create an
            // account.
            var accessInfo = _dialogService.EditConnection(_proomApiService, _dataAccessFactory, new AccessInfoViewModel(null), _accessInfos, Window);
            if (accessInfo != null)
            {
                IsConfigurationChanged = true;
                Init();
            }
        }

        private AccessInfoViewModel _selectedAccessInfo;

        public AccessInfoViewModel SelectedAccessInfo {
            get
            {
                return _selectedAccessInfo;
            }
            set
            {
                _selectedAccessInfo = value;
                // The selection is passed to the project-space control before the change
                // notifications are raised.
                ProjectspaceControlViewModel.SetAccessInfo(_selectedAccessInfo);
                OnPropertyChanged("SelectedAccessInfo");
                OnPropertyChanged("IsAccessInfoSelected");
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsAccessInfoSelected
        {
            get {
                return SelectedAccessInfo != null;
            }
        }

        public void Init()
        {
            // With no root folder set, nothing is loaded and the current list is kept.
            if (string.IsNullOrEmpty(RootFolderModel.RootFolder))
            {
                return;
            }
            var worker = new BackgroundWorker();
            // The list is cleared up front, so it stays empty while the load runs.
            // RunWorkerCompleted fills it again on the context that started the worker.
            AccessInfos.Clear();
            IsBusy = true;
            IReadOnlyCollection<AccessInfoViewModel> accessInfos=null;
            worker.DoWork += (sender, args)=>
            {
                accessInfos = LoadAccessInfos();
            };
            worker.RunWorkerCompleted += (sender, args) =>
            {
                // accessInfos is null here if LoadAccessInfos threw in DoWork: the error is shown.
                if (args.Error != null)
                    _dialogService.ShowMessage(args.Error.Message, MessageBoxImage.Error);
                else
                    accessInfos.ToList().ForEach(x => AccessInfos.Add(x));                
                IsBusy = false;
            };            
            worker.RunWorkerAsync();
        }

        private IReadOnlyCollection<AccessInfoViewModel> LoadAccessInfos()
        {
            // The raw records are kept in _accessInfos for the Add and Edit dialogs. This call
            // also creates the cached data service that LoadAccessInfo uses through its field.
            _accessInfos = ProomSyncDataService.GetAccessInfos(null);
            return _accessInfos.ToList().Select(LoadAccessInfo).ToList();
        }

        private AccessInfoViewModel LoadAccessInfo(AccessInfo accessInfo)
        {
            // By default the account counts as connected with no project spaces. Any exception
            // below leaves ProjectSpaces null and sets IsConnected to false.
            IReadOnlyCollection<ProjectSpaceData> projectSpaces = null;
            var isConnected = true;
            try
            {
                try
                {
                    // The record's Password is overwritten in place with the decrypted value.
                    accessInfo.Password = Crypting.Decrypt(accessInfo.Password);
                }
                catch (ProomSecurityException e)
                {
                    // On this specific message, the value in AdditionalData is encrypted and
                    // stored back, and the in-memory password is set to the plain value. The
                    // exception is still rethrown, so the account shows as not connected for this
                    // load.
                    if (e.Message == Crypting.TheIdMustBeReplacedMessage)
                    {
                        accessInfo.Password = Crypting.Encrypt(e.AdditionalData);
                        _proomSyncDataService.UpdateAccessInfo(accessInfo);
                        accessInfo.Password = e.AdditionalData;
                    }
                    throw;
                }
                Guid memberId;
                // The member id returned through the out parameter is not used.
                projectSpaces = ConnectionControlViewModel.GetProjectSpaces(_proomApiService, ProomSyncDataService, accessInfo, out memberId);
            }
            catch
            {
                isConnected = false;
            }
            // Each account view model gets its own data service from the factory, not the cached
            // one.
            return new AccessInfoViewModel(_dataAccessFactory.GetProomSyncDataService())
            {
                Id = accessInfo.Id,
                Uri = accessInfo.Uri,
                UserName = accessInfo.UserName,
                Password = accessInfo.Password,
                MemberId = accessInfo.MemberId,
                Name = accessInfo.Name,
                Locale = accessInfo.Locale,
                ProjectSpaces = projectSpaces,
                IsConnected = isConnected,
                MaxSynchronizeFileSize = accessInfo.MaxFileSize,
                IsEnabled = accessInfo.IsEnabled
            };
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        IProomSyncDataService _proomSyncDataService;
        private bool _isBusy;
        private ISynchronizerDataService _synchronizerDataService;
        private IFileSyncDataService _fileSyncDataService;

        /// <summary>
        /// The three services below are created on first use and rebuilt after a root-folder
        /// change.
        /// </summary>
        IProomSyncDataService ProomSyncDataService => _proomSyncDataService ?? (_proomSyncDataService = _dataAccessFactory.GetProomSyncDataService());

        ISynchronizerDataService SynchronizerDataService => _synchronizerDataService ?? (_synchronizerDataService = _dataAccessFactory.GetSynchronizerDataService());
        IFileSyncDataService FileSyncDataService => _fileSyncDataService ?? (_fileSyncDataService = _dataAccessFactory.GetFileSyncDataService("Provider1"));
        /// <summary>
        /// Nothing in this class sets it back to false after it turns true.
        /// </summary>
        public bool IsConfigurationChanged { get; private set; }
    }
}
