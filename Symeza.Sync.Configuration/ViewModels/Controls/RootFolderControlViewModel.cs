/*
 * Drives the root-folder step of the configuration. It shows the current root folder, lets the
 * user pick a new one, and has the root folder service apply the change while reporting progress.
 * The folder comes from the registry handler; when none is stored, a value from the service is
 * used and written back to the registry. CanNext tracks whether a usable folder is set, and each
 * change to it calls UpdateCommands so the host can refresh its navigation.
 */
using Symeza.ProSystem.Trace;
using Symeza.Sync.Configuration.Commands.AsyncCommands;
using Symeza.Sync.Configuration.Helpers;
using Symeza.Sync.Configuration.Services.Interfaces;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Symeza.Sync.IO.LocalResources;

namespace Symeza.Sync.Configuration.ViewModels.Controls
{
    public class RootFolderControlViewModel : BaseViewModel, IConfigurationStep
    {
        private readonly IRootFolderService _rootFolderService;
        private readonly IDialogService _dialogService;
        private readonly PTracer _tracer;
        private string _rootFolder;
        private string _busyContent;
        private bool _isBusy;
        private bool _canNext;

        public bool IsInitialConfiguration { get; set; }
        public ICommand CancelMoveCommand { get; }
        public ICommand SelectFolderCommand { get; }
        public Action UpdateCommands { get; set; }
        public Action RootFolderChanged { get; set; }

        public RootFolderControlViewModel(IRegistryHandler registryHandler, IRootFolderService rootFolderService, IDialogService dialogService, PTracer tracer)
        {
            _rootFolderService = rootFolderService;
            _dialogService = dialogService;
            _tracer = tracer;

            // When no folder is stored, the service's empty-root-folder value is used and written
            // back, so later reads find it.
            RootFolder = registryHandler.GetRootFolder();
            if (string.IsNullOrEmpty(RootFolder))
            {
                RootFolder = _rootFolderService.GetEmptyRootFolder();
                registryHandler.SetRootFolder(RootFolder);
            }

            // Forwards Cancel to the root folder service; the command itself changes neither
            // IsBusy nor CanNext.
            CancelMoveCommand = new RelayCommand(o => _rootFolderService.Cancel());
            SelectFolderCommand = new AsyncCommand(SelectFolderAsync);
            CanNext = !string.IsNullOrEmpty(RootFolder);
        }

        public string RootFolder
        {
            get { return _rootFolder; }
            set
            {
                _rootFolder = value;
                OnPropertyChanged(nameof(RootFolder));
            }
        }

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                _busyContent = value;
                OnPropertyChanged(nameof(BusyContent));
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        private async Task SelectFolderAsync()
        {
            var newFolder = _dialogService.SelectFolder(RootFolder, RootFolderControlRes.SelectFolderDescription);
            // A null return means the dialog was not confirmed, so nothing changes, including
            // CanNext.
            if (newFolder == null)
            {
                return;
            }
            IsBusy = true;
            bool result;
            try
            {
                // The progress callback sets BusyContent, so status text from the service shows
                // while IsBusy is true.
                result = await AsyncHelper.RunAsync(() => _rootFolderService.ChangeRootFolder(newFolder, ChangeRootFolderProgress));
            }
            catch (Exception exception)
            {
                // On failure the exception is traced and shown, and CanNext turns false. The
                // finally block still clears IsBusy before the method returns.
                _tracer.TraceException(exception);
                _dialogService.ShowMessage(exception.Message, MessageBoxImage.Error);
                CanNext = false;
                return;
            }
            finally
            {
                IsBusy = false;
            }

            if (result)
            {
                RootFolder = newFolder;

                // RootFolderChanged runs after RootFolder holds the new path, so handlers read the
                // new value.
                RootFolderChanged?.Invoke();
                CanNext = true;
            }
            else
            {
                // A false result keeps the old RootFolder but still blocks Next until a folder
                // change succeeds.
                CanNext = false;
                _dialogService.ShowMessage(RootFolderControlRes.ErrorNoValidProomFolder, MessageBoxImage.Exclamation);
            }
        }

        public bool CanNext
        {
            get { return _canNext; }
            set
            {
                _canNext = value;
                OnPropertyChanged(nameof(CanNext));
                UpdateCommands?.Invoke();
            }
        }

        public bool CanPrev => false;
        public Task<bool> BeforeNext()
        {
            return Task.FromResult(true);
        }

        private void ChangeRootFolderProgress(string status)
        {
            BusyContent = status;
        }
    }
}
