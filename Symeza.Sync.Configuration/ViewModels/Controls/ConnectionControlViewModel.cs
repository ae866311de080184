using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Presentation;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.Proom;

namespace Symeza.Sync.Configuration.ViewModels.Controls
{
    /// <summary>
    /// The account's connection (name, server, login): a wizard step, and the content of the
    /// connection dialog, whose OK checks the account against the server and saves it.
    /// </summary>
    public class ConnectionControlViewModel : BaseViewModel, IConfigurationStep
    {
        private readonly IProomApiService _proomApiService;
        private readonly IDataAccessFactory _dataAccessFactory;
        private readonly IReadOnlyCollection<AccessInfo> _accessInfos;
        private readonly IDialogService _dialogService;
        private readonly IDialog _window;
        private IProomSyncDataService _proomSyncDataService;
        private IReadOnlyCollection<ProjectSpaceData> _projectSpaces;
        private Guid _id;
        private Guid _memberId;
        private string _name;
        private string _uri;
        private string _userName;
        private string _password;
        private string _locale;
        private bool _isBusy;

        public ConnectionControlViewModel(IProomApiService proomApiService, IDataAccessFactory dataAccessFactory,
            IReadOnlyCollection<AccessInfo> accessInfos, IDialogService dialogService, IDialog window)
        {
            _proomApiService = proomApiService;
            _dataAccessFactory = dataAccessFactory;
            _accessInfos = accessInfos;
            _dialogService = dialogService;
            _window = window;
            OkCommand = new AsyncCommand(OkAsync, () => CanNext && !IsBusy);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public Action UpdateCommands { get; set; }
        public Action<IReadOnlyCollection<ProjectSpaceData>> ConnectionChecked { get; set; }
        public AsyncCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Opened on first use (with its tables), so it belongs to the root folder current then.
        /// </summary>
        private IProomSyncDataService ProomSyncDataService
        {
            get
            {
                if (_proomSyncDataService == null)
                {
                    var proomSyncDataService = _dataAccessFactory.GetProomSyncDataService();
                    proomSyncDataService.CheckDb();
                    _proomSyncDataService = proomSyncDataService;
                }
                return _proomSyncDataService;
            }
        }

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value, nameof(Name)); }
        }

        public string Uri
        {
            get { return _uri; }
            set { SetField(ref _uri, value, nameof(Uri)); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetField(ref _userName, value, nameof(UserName)); }
        }

        public string Password
        {
            get { return _password; }
            set { SetField(ref _password, value, nameof(Password)); }
        }

        public string Locale
        {
            get { return _locale; }
            set { SetField(ref _locale, value, nameof(Locale)); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetField(ref _isBusy, value, nameof(IsBusy)); }
        }

        private void SetField<T>(ref T field, T value, string propertyName)
        {
            field = value;
            OnPropertyChanged(propertyName);
            UpdateCommands?.Invoke();
            OkCommand.RaiseCanExecuteChanged();
        }

        public bool CanPrev => true;

        /// <summary>
        /// A name no other account has (ignoring case), a server and a login.
        /// </summary>
        public bool CanNext
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(Uri) && !string.IsNullOrWhiteSpace(UserName)
                    && !_accessInfos.Any(a => a.Id != _id && string.Equals(a.Name, Name.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        public void SetAccessInfo(AccessInfoViewModel accessInfo)
        {
            _id = accessInfo.Id;
            _memberId = accessInfo.MemberId;
            Name = accessInfo.Name;
            Uri = accessInfo.Uri;
            UserName = accessInfo.UserName;
            Password = accessInfo.Password;
            Locale = accessInfo.Locale;
        }

        /// <summary>
        /// Drops the data service, after the root folder has changed.
        /// </summary>
        public void ResetDb()
        {
            _proomSyncDataService = null;
        }

        /// <summary>
        /// The account as stored: password encrypted, id empty for a new account, member id from
        /// the last check.
        /// </summary>
        public AccessInfo GetAccessInfo()
        {
            var accessInfo = CreateAccessInfo();
            accessInfo.Password = Crypting.Encrypt(Password ?? string.Empty);
            return accessInfo;
        }

        private AccessInfo CreateAccessInfo()
        {
            return new AccessInfo
            {
                Id = _id,
                Name = Name?.Trim(),
                Uri = Uri?.Trim(),
                UserName = UserName?.Trim(),
                Password = Password ?? string.Empty,
                Locale = Locale ?? string.Empty,
                MemberId = _memberId,
                IsEnabled = true
            };
        }

        public async Task<bool> BeforeNext()
        {
            var error = await CheckAsync();
            if (error != null)
            {
                ShowError(error);
                return false;
            }
            ConnectionChecked?.Invoke(_projectSpaces);
            return true;
        }

        /// <summary>
        /// Asks the server for the account's project spaces on a worker thread; null when it
        /// answered, otherwise the error text.
        /// </summary>
        internal async Task<string> CheckAsync()
        {
            IsBusy = true;
            try
            {
                var accessInfo = CreateAccessInfo();
                return await Task.Run(() =>
                {
                    try
                    {
                        _projectSpaces = GetProjectSpaces(_proomApiService, ProomSyncDataService, accessInfo, out _memberId);
                        return null;
                    }
                    catch (Exception e)
                    {
                        return e.Message;
                    }
                });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// OK of the connection dialog: checks the account, saves it with its project spaces (the
        /// stored choices kept) and closes the dialog.
        /// </summary>
        private async Task OkAsync()
        {
            if (!await BeforeNext())
                return;
            await Task.Run(() => Save());
            _window.DialogResult = true;
            _window.Close();
        }

        /// <summary>
        /// Stores the checked account and the project spaces the check found.
        /// </summary>
        internal void Save()
        {
            var accessInfo = GetAccessInfo();
            var projectSpaces = _projectSpaces.Select(x => new DataAccess.Models.ProjectSpace
            {
                Id = x.Id,
                Found = x.Found,
                Length = x.Length,
                Locked = x.IsLocked,
                MappedName = x.MappedName ?? "",
                MappedNewName = x.MappedName ?? "",
                Name = x.ProjectSpace,
                Synchronize = x.Synchronize,
                ClientId = x.ClientId,
                ClientName = x.ClientName
            }).ToList();
            ProomSyncDataService.InsertOrUpdateAccessInfo(accessInfo, projectSpaces);
            _id = accessInfo.Id;
        }

        private void Cancel()
        {
            _window.DialogResult = false;
            _window.Close();
        }

        private void ShowError(string message)
        {
            _dialogService.ShowMessage(message, MessageBoxImage.Error);
        }

        /// <summary>
        /// The server's project spaces of the account (password in plain text) with the stored
        /// choices; stored synchronised spaces the server no longer lists come back not found.
        /// </summary>
        public static IReadOnlyCollection<ProjectSpaceData> GetProjectSpaces(IProomApiService proomApiService,
            IProomSyncDataService proomSyncDataService, AccessInfo accessInfo, out Guid memberId)
        {
            var stored = proomSyncDataService.GetProjectSpaces(accessInfo.Id);
            var projectSpaces = proomApiService.GetProjectSpaces(accessInfo, out memberId).Select(p =>
            {
                var s = stored.FirstOrDefault(x => x.Id == p.Id);
                return new ProjectSpaceData(p.Id, s?.Synchronize ?? false, p.Name, s?.MappedName ?? string.Empty, p.IsLocked, true, p.Length, p.ClientName, p.ClientId);
            }).ToList();
            projectSpaces.AddRange(stored.Where(s => s.Synchronize && projectSpaces.All(p => p.Id != s.Id))
                .Select(s => new ProjectSpaceData(s.Id, true, s.Name, s.MappedName, s.Locked, false, s.Length, s.ClientName, s.ClientId)));
            return projectSpaces;
        }
    }
}
