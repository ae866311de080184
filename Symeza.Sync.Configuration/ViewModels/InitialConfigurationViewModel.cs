/*
 * Runs a three-step setup wizard inside a dialog: root folder, then connection, then project
 * spaces. The steps are IConfigurationStep objects held in order in _steps, and CurrentStep marks
 * the active one. NextAsync asks the active step's BeforeNext before moving forward, and Prev
 * moves back one step. The child steps call OnUpdateCommands so the wizard buttons re-check
 * whether they are enabled. The connection step passes the project spaces it finds to the last
 * step, and Finish saves the account and its project spaces off the UI thread before closing the
 * dialog with a true result.
 */
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Helpers;
using Symeza.Sync.Configuration.Presentation;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.Configuration.ViewModels.Controls;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.ProSystem.Trace;
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync.Configuration.ViewModels
{
    public class InitialConfigurationViewModel : BaseViewModel
    {
        private readonly IDataAccessFactory _dataAccessFactory;
        private readonly IDialog _window;
        private readonly PTracer _tracer;
        private readonly List<IConfigurationStep> _steps;
        private readonly ProjectspaceControlViewModel _projectspaceControlViewModel;
        private readonly ConnectionControlViewModel _connectionControlViewModel;
        private IProomSyncDataService _proomSyncDataService;

        /// <summary>
        /// Created on first use from the factory. NextAsync sets the field back to null when
        /// leaving the first step, so the next access builds a new service.
        /// </summary>
        IProomSyncDataService ProomSyncDataService => _proomSyncDataService ?? (_proomSyncDataService = _dataAccessFactory.GetProomSyncDataService());

        private IConfigurationStep _currentStep;

        public InitialConfigurationViewModel(
           IRegistryHandler registryHandler,
           IRootFolderService rootFolderService,
           IDialogService dialogService,
           IProomApiService proomApiService,
           IDataAccessFactory dataAccessFactory,
           IDialog window, PTracer tracer)
        {
            _dataAccessFactory = dataAccessFactory;
            _window = window;
            _tracer = tracer;
            // The commands must exist before CurrentStep is first assigned, because its setter
            // calls PrevCommand.RaiseCanExecuteChanged.
            CancelCommand = new DelegateCommand(Cancel);
            PrevCommand = new DelegateCommand(Prev, CanPrev);
            NextCommand = new AsyncCommand(NextAsync, CanNext);
            FinishCommand = new AsyncCommand(FinishAsync, CanFinish);
            var rootFolderControlViewModel = new RootFolderControlViewModel(registryHandler, rootFolderService, dialogService, _tracer)
            {
                IsInitialConfiguration = true,
                UpdateCommands = OnUpdateCommands
            };

            // The connection step starts with an empty list of known accounts. Its two callbacks
            // keep the wizard buttons and the project-space step up to date.
            _connectionControlViewModel = new ConnectionControlViewModel(
                proomApiService, dataAccessFactory, new List<AccessInfo>(), dialogService, null)
            {
                UpdateCommands = OnUpdateCommands,
                ConnectionChecked = OnConnectionChecked
            };
            _connectionControlViewModel.SetAccessInfo(new AccessInfoViewModel(null) { Name = "DefaultAccount" });
            // The project-space step starts with the shared default file-size limit, and the limit
            // is switched on.
            _projectspaceControlViewModel = new ProjectspaceControlViewModel(_dataAccessFactory, true)
            {
                MaxSynchronizeFileSize = SettingsWindowViewModel.DefaultMaxSyncFileSize,
                SizeLimit = true
            };

            CurrentStep = rootFolderControlViewModel;
            _steps = new List<IConfigurationStep>
            {
                rootFolderControlViewModel, _connectionControlViewModel, _projectspaceControlViewModel
            };
        }
        
        private async Task FinishAsync()
        {
            // The work runs on the thread pool. The window is touched only after the await, back
            // on the caller's context.
            await Task.Run(() =>
            {
                var accessInfo = _connectionControlViewModel.GetAccessInfo();
                accessInfo.MaxFileSize = _projectspaceControlViewModel.MaxFileSize;

                // MappedName and MappedNewName both start from MappedName, and a null value
                // becomes an empty string.
                var projectSpaces = _projectspaceControlViewModel.ProjectSpaces
                    .ToList().Select(x => new DataAccess.Models.ProjectSpace
                    {
                        Id = x.Id,
                        Found = x.IsFound,
                        Length = x.Length,
                        Locked = x.IsLocked,
                        MappedName = x.MappedName ?? "",
                        MappedNewName = x.MappedName ?? "",
                        Name = x.ProjectSpace,
                        Synchronize = x.Synchronize,
                        ClientId = x.ClientId,
                        ClientName = x.ClientName
                    }).ToList(); 
                // Only synchronized spaces with no mapped name are grouped, by lower-cased name.
                // For example, "Docs" and "docs" form a group of 2, so both go to SetMappedName,
                // while a name that appears once is skipped. ToList finishes the grouping before
                // any SetMappedName call, so changes made by that call don't change which items
                // are grouped.
                foreach (var group in projectSpaces.Where(ps => ps.Synchronize && string.IsNullOrEmpty(ps.MappedName))
                    .GroupBy(ps => ps.Name.ToLower()).ToList().Where(pg => pg.Count() > 1))
                {
                    foreach (var ps in group)
                    {
                        ProjectRoomsHelper.SetMappedName(projectSpaces, ps);
                    }
                }

                ProomSyncDataService.InsertOrUpdateAccessInfo(accessInfo, projectSpaces);
            });
            _window.DialogResult = true;
            _window.Close();
        }

        private void OnConnectionChecked(IReadOnlyCollection<ProjectSpaceData> projectSpaces)
        {
            _projectspaceControlViewModel.SetProjectSpaces(projectSpaces);
        }

        private void OnUpdateCommands()
        {
            NextCommand.RaiseCanExecuteChanged();
            PrevCommand.RaiseCanExecuteChanged();
            FinishCommand.RaiseCanExecuteChanged();
        }

        public IConfigurationStep CurrentStep {
            get
            {
                return _currentStep;
            }
            set
            {
                _currentStep = value;
                // Only Prev is refreshed here. Callers refresh Next and Finish through
                // OnUpdateCommands.
                OnPropertyChanged("CurrentStep");
                PrevCommand.RaiseCanExecuteChanged();
            }
        }

        private bool CanFinish()
        {
            // This is a reference comparison, so Finish is enabled only on the project-space step.
            return CurrentStep == _projectspaceControlViewModel;
        }

        private bool CanNext()
        {
            return CurrentStep?.CanNext == true;
        }
        private async Task NextAsync()
        {                       
            // When BeforeNext returns false, the wizard stays on the current step.
            if (await CurrentStep.BeforeNext())
            {
                // From the root-folder step (index 0) this gives 1, and from the connection step
                // it gives 2. The current step's CanNext decides whether Next can run at all.
                var nextIndex = _steps.IndexOf(CurrentStep) + 1;

                // Leaving the root-folder step drops the cached data service and resets the
                // connection step's database state, so both are rebuilt from the chosen folder's
                // setup.
                if (nextIndex == 1) // rootdir
                {
                    _proomSyncDataService = null;
                    _connectionControlViewModel.ResetDb();
                }
                CurrentStep = _steps[nextIndex];
                OnUpdateCommands();
            }
        }


        private bool CanPrev()
        {
            return CurrentStep?.CanPrev == true;
        }

        private void Prev()
        {
            // This depends on the first step reporting CanPrev as false. Otherwise the index would
            // be -1.
            var prevIndex = _steps.IndexOf(CurrentStep) - 1;
            CurrentStep = _steps[prevIndex];
            OnUpdateCommands();
        }

        private void Cancel()
        {
            _window.DialogResult = false;
            _window.Close();
        }

        public DelegateCommand PrevCommand { get; }
        public AsyncCommand NextCommand { get; }
        public AsyncCommand FinishCommand { get; }
        public DelegateCommand CancelCommand { get; }
    }
}
