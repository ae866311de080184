/*
 * Lets the user choose which project spaces of one access info are synchronized and set an
 * optional maximum file size, then writes the choice back through the sync data service.
 * SetAccessInfo loads the values and also records them as a baseline. HasChanges compares the
 * current size limit, maximum size and selected Ids against that baseline and gates both Save and
 * Cancel. Cancel reloads the stored access info, discarding edits. A successful save moves the
 * baseline to the current values and calls Saved.
 */
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Helpers;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Symeza.Sync.Proom.LocalResources;

namespace Symeza.Sync.Configuration.ViewModels.Controls
{
    public class ProjectspaceControlViewModel : BaseViewModel, IConfigurationStep
    {
        private readonly IDataAccessFactory _dataAccessFactory;

        private int _notChangedMaxSynchronizeFileSize;
        private bool _notChangedSizeLimit;
        private List<Guid> _notChangedSelectedIds = new List<Guid>();
        /// <summary>
        /// Holds separate copies of the loaded rows, so their Synchronize flags stay as loaded
        /// while the user edits ProjectSpaces.
        /// </summary>
        private List<ProjectSpaceViewModel> _projectSpacesInitial = new List<ProjectSpaceViewModel>();
        private Guid _accessInfoId;
        private AccessInfoViewModel _accessInfo;
        private int _maxSynchronizeFileSize;
        private bool _isBusy;
        private bool _sizeLimit;
        private bool _selectAll;
        public Action Saved { get; set; }

        public ProjectspaceControlViewModel(IDataAccessFactory dataAccessFactory, bool isInitial)
        {
            IsInitial = isInitial;
            _dataAccessFactory = dataAccessFactory;

            // Both commands are enabled only while HasChanges is true, and each setter that
            // affects it calls RaiseCanExecuteChanged.
            SaveCommand = new AsyncCommand(SaveAsync, () => HasChanges);
            CancelCommand = new DelegateCommand(Cancel, () => HasChanges);
        }

        public int MaxSynchronizeFileSize
        {
            get { return _maxSynchronizeFileSize; }
            set
            {
                _maxSynchronizeFileSize = value;
                OnPropertyChanged(nameof(MaxSynchronizeFileSize));
                OnPropertyChanged(nameof(HasChanges));
                SaveCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }

        }

        public bool IsInitial { get; }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string ProjectspaceGridHeader => ProjectspaceControlRes.ProjectspaceGridHeader;

        /// <summary>
        /// Passes the selected count and the total count, so 3 of 10 selected formats with 3 and
        /// 10.
        /// </summary>
        public string ProjectspaceLabel => string.Format(ProjectspaceControlRes.ProjectspaceLabel, ProjectSpaces.Count(x => x.Synchronize), ProjectSpaces.Count);



        private void Cancel()
        {
            SetAccessInfo(_accessInfo);
        }

        private async Task SaveAsync()
        {
            IsBusy = true;
            // Copies each row into a ProjectSpace, turning a null MappedName into an empty string
            // for both the old and the new mapped name.
            var projectSpaces = ProjectSpaces.ToList().Select(x => new ProjectSpace { Id = x.Id, Found = x.IsFound, Length = x.Length, Locked = x.IsLocked, MappedName = x.MappedName ?? "", MappedNewName = x.MappedName ?? "", Name = x.ProjectSpace, Synchronize = x.Synchronize, ClientId = x.ClientId, ClientName = x.ClientName }).ToList();

            // Selected spaces without a mapped name are grouped by lower-cased name, and only
            // groups of two or more collide. Example: "Plans" and "plans" are both selected, and
            // "Plans" was already selected when loaded. Only "plans" is passed to
            // ProjectRoomsHelper.SetMappedName.
            foreach (var group in projectSpaces.Where(ps => ps.Synchronize && string.IsNullOrEmpty(ps.MappedName)).GroupBy(ps => ps.Name.ToLower()).ToList().Where(pg => pg.Count() > 1))
            {
                var alreadySyncedWithThisName = _projectSpacesInitial.Where(ps => ps.Synchronize && ps.ProjectSpace.ToLower() == group.Key).ToList();

                foreach (var g in group.Where(g => alreadySyncedWithThisName.All(a => a.Id != g.Id)).ToList())
                {
                    ProjectRoomsHelper.SetMappedName(projectSpaces, g);
                }
            }
            try
            {
                // The update runs on a thread-pool thread, and MaxFileSize sends null when no size
                // limit applies.
                await Task.Run(() => _dataAccessFactory.GetProomSyncDataService().UpdateProjectSpaces(_accessInfoId, MaxFileSize, projectSpaces));
            }
            catch
            {
                // IsBusy is cleared before the exception is rethrown, so the view is not left
                // busy.
                IsBusy = false;
                throw;
            }

            // The baseline is reset only after the update returns, so if it throws, HasChanges
            // stays true.
            _notChangedMaxSynchronizeFileSize = MaxSynchronizeFileSize;
            _notChangedSizeLimit = SizeLimit;
            _notChangedSelectedIds = GetSelectedIds();
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(HasChanges));

            IsBusy = false;
            // Saved is called without a null check, so it must be assigned before a save runs.
            Saved();
        }

        public AsyncCommand SaveCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public bool SizeLimit
        {
            get { return _sizeLimit; }
            set
            {
                _sizeLimit = value;
                OnPropertyChanged(nameof(SizeLimit));
                OnPropertyChanged(nameof(HasChanges));
                SaveCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<ProjectSpaceViewModel> ProjectSpaces { get; } = new ObservableCollection<ProjectSpaceViewModel>();

        public bool SelectAll
        {
            get { return _selectAll; }
            set
            {
                _selectAll = value;
                OnPropertyChanged(nameof(SelectAll));
                // Setting each row's Synchronize fires that row's handler from SetProjectSpaces,
                // which refreshes HasChanges and the commands.
                ProjectSpaces.ToList().ForEach(x => x.Synchronize = value);
                OnPropertyChanged(nameof(ProjectspaceLabel));
            }
        }

        /// <summary>
        /// This step never allows moving forward and always allows going back; BeforeNext always
        /// succeeds.
        /// </summary>
        public bool CanNext => false;

        public bool CanPrev => true;

        public Task<bool> BeforeNext()
        {
            return Task.FromResult(true);
        }

        public bool HasChanges
        {
            get
            {
                var selectedIds = GetSelectedIds();
                // Selection is compared as a set: equal counts with every baseline Id still
                // selected means unchanged, in any order.
                return _notChangedSizeLimit != _sizeLimit
                    || _notChangedMaxSynchronizeFileSize != _maxSynchronizeFileSize
                    || selectedIds.Count != _notChangedSelectedIds.Count
                    || _notChangedSelectedIds.Any(x => !selectedIds.Contains(x));
            }
        }

        private List<Guid> GetSelectedIds()
        {
            return ProjectSpaces.ToList().Where(x => x.Synchronize).Select(x => x.Id).ToList();
        }

        public void SetProjectSpaces(IReadOnlyCollection<ProjectSpaceData> projectSpaces)
        {
            ProjectSpaces.Clear();
            _projectSpacesInitial.Clear();
            if (projectSpaces != null)
            {
                projectSpaces.ToList().ForEach(x =>
                {
                    ProjectSpaces.Add(new ProjectSpaceViewModel(x));
                    _projectSpacesInitial.Add(new ProjectSpaceViewModel(x));
                });
            }
            // The selection baseline is taken from the freshly loaded rows before any handler is
            // attached.
            _notChangedSelectedIds = GetSelectedIds();

            ProjectSpaces.ToList().ForEach(x =>
            {
                x.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(ProjectSpaceViewModel.Synchronize))
                    {
                        SaveCommand.RaiseCanExecuteChanged();
                        CancelCommand.RaiseCanExecuteChanged();
                        OnPropertyChanged(nameof(HasChanges));
                        OnPropertyChanged(nameof(ProjectspaceLabel));
                    }
                };
            });

            // The backing field is set directly because the SelectAll setter would also clear
            // every row's Synchronize flag.
            _selectAll = false;
            OnPropertyChanged(nameof(SelectAll));
            SaveCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(HasChanges));
            OnPropertyChanged(nameof(ProjectspaceLabel));
        }

        public void SetAccessInfo(AccessInfoViewModel accessInfo)
        {
            _accessInfo = accessInfo;
            if (accessInfo != null)
            {
                _accessInfoId = accessInfo.Id;
                // Each chained assignment sets the property, which raises its notifications, and
                // records the same value as baseline. A null MaxSynchronizeFileSize means no
                // limit: SizeLimit becomes false and the size field shows the default.
                _notChangedMaxSynchronizeFileSize = MaxSynchronizeFileSize = accessInfo.MaxSynchronizeFileSize ?? SettingsWindowViewModel.DefaultMaxSyncFileSize;
                _notChangedSizeLimit = SizeLimit = accessInfo.MaxSynchronizeFileSize.HasValue;
                SetProjectSpaces(accessInfo.ProjectSpaces);
                return;
            }

            // With no access info, the Id is Guid.Empty, the default size applies with the limit
            // on, and no project spaces are shown.
            _accessInfoId = Guid.Empty;
            _notChangedMaxSynchronizeFileSize = MaxSynchronizeFileSize = SettingsWindowViewModel.DefaultMaxSyncFileSize;
            _notChangedSizeLimit = SizeLimit = true;
            SetProjectSpaces(new List<ProjectSpaceData>());
        }

        public int? MaxFileSize
        {
            get
            {
                if (!SizeLimit)
                {
                    return null;
                }
                return MaxSynchronizeFileSize;
            }
        }
    }
}
