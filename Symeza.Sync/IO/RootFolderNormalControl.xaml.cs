/*
 * Lets the user relocate the sync root folder while a busy overlay is shown. The folder dialog
 * loop checks each pick with RootFolderService.IsValidTarget, and a valid pick goes to
 * SelectFolderWorker, which restarts Explorer for the current directory, raises busy state and
 * OnChanging, then runs ChangeRootFolder on a BackgroundWorker. ChangeRootFolder reports status
 * through a callback that sets BusyContent. The move action and the cancel command share one
 * lazily created RootFolderService built from the Configuration in DataContext, so the DataContext
 * must be set before either is used.
 */
using Symeza.Sync.IO.LocalResources;
using Symeza.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// Interaction logic for RootFolderNormalControl.xaml
    /// </summary>
    public partial class RootFolderNormalControl : ConfigurationStepControl
    {
        private ICommand _CancelMoveCommand;
        private bool _IsBusy;
        private string _BusyContent = string.Empty;
        private RootFolderService _RootFolderService;

        public RootFolderNormalControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A non-empty target must already hold databases\Synchronizer.db, and then it is adopted
        /// without copying. An empty target receives the content: it is moved when both paths share
        /// a drive root, and copied otherwise (RootFolderService).
        /// </summary>
        private void MoveButton_Click(object sender, RoutedEventArgs e)
        {
            using System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            bool finish = false;
            do
            {

                dialog.Description = LocalResources.RootFolderControlRes.SelectFolderDescription;

                // The dialog opens at the current directory, and that value also passes to
                // ExplorerHandler.RestartExplorer before the background work starts.
                dialog.SelectedPath = ViewModel.Directory;
                dialog.ShowNewFolderButton = true;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string targetFolder = dialog.SelectedPath;
                    // A rejected target shows a warning, and the loop reopens the dialog so the
                    // user can pick again.
                    if (RootFolderService.IsValidTarget(targetFolder))
                    {
                        // The worker starts and the loop ends without waiting, so the dialog
                        // closes while the change keeps running in the background.
                        SelectFolderWorker(() =>
                        {
                            // The status callback runs on the worker thread, so BusyContent and
                            // its PropertyChanged event are raised from there.
                            RootFolderService.ChangeRootFolder(targetFolder, status => BusyContent = status);
                        });

                        finish = true;
                    }
                    else
                    {
                        MessageBox.Show(LocalResources.RootFolderControlRes.ErrorNoValidProomFolder, "PROOM Sync", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    finish = true;
                }
            } while (!finish);

        }

        public ICommand CancelMoveCommand
        {
            get
            {
                if (_CancelMoveCommand == null)
                {
                    // The first delegate requests cancellation of the running change, and the
                    // second reads CanCancel to decide whether the command is available.
                    _CancelMoveCommand = new RelayCommand(
                        p =>
                        {
                            RootFolderService.Cancel();
                        },
                        o =>
                        {
                            return RootFolderService.CanCancel;
                        });
                }
                return _CancelMoveCommand;
            }
        }

        public string BusyContent
        {
            get { return _BusyContent; }
            set
            {
                if (_BusyContent != value)
                {
                    _BusyContent = value;
                    OnPropertyChanged("BusyContent");
                    // Runs on the worker thread for each file, so every progress update slows the
                    // copy or move by 20 ms.
                    System.Threading.Thread.Sleep(20);
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if (value != _IsBusy)
                {
                    _IsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }


        /// <summary>
        /// Created on first read from the ViewModel at that moment and then reused, so later
        /// DataContext changes do not reach this service.
        /// </summary>
        private RootFolderService RootFolderService => _RootFolderService ?? (_RootFolderService = new RootFolderService(ViewModel));

        private Configuration _ViewModel;
        private Configuration ViewModel
        {
            get
            {
                // The cast is cached only once it succeeds; while DataContext is not a
                // Configuration, this returns null and retries on the next read.
                if (_ViewModel == null)
                {
                    this._ViewModel = this.DataContext as Configuration;
                }
                return _ViewModel;
            }
        }

        protected override bool OnBeforeLeave()
        {
            string errorText = string.Empty;
            // The message is discarded; only the result decides whether the step may be left.
            if (this.ViewModel.CheckConfigurationData(out errorText))
            {
                return true;
            }
            return false;
        }

        public override bool SaveConfiguration(out string errorMessage)
        {
            bool saveGSToReg = false;
            // The directory is created first so SaveConfigurationData works on a folder that
            // exists; the saveGSToReg result is ignored.
            this.ViewModel.CreateFolder(this.ViewModel.Directory);
            return this.ViewModel.SaveConfigurationData(out saveGSToReg, out errorMessage);
        }

        public override void DeleteConfiguration()
        {
            this.ViewModel.DeleteConfigurationData();
        }

        internal void SetDataContext(Configuration configuration)
        {
            this.DataContext = configuration;
            this._ViewModel = configuration;
        }


        /// <summary>
        /// Runs the delegate on a BackgroundWorker while the busy overlay is shown. Completion
        /// handling, including error reporting, runs on the thread that started the worker.
        /// </summary>
        private void SelectFolderWorker(Action doWorkDelegate)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, ea) =>
            {
                doWorkDelegate.Invoke();
            };
            bw.RunWorkerCompleted += (s, ea) =>
            {
                // Pairs with the OnChanging call made before the worker starts, and runs whether
                // the work succeeded or threw.
                this.OnChanged(true);
                Cursor = Cursors.Arrow;
                IsBusy = false;
                // An exception thrown by ChangeRootFolder arrives here as ea.Error instead of
                // propagating, and the user sees only a generic message.
                if (ea.Error != null)
                {
                    MessageBox.Show(LocalResources.RootFolderControlRes.ErrorChangingFolder, "PROOM Sync", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            // Runs synchronously on the calling thread with the directory that is current before
            // the change, so the busy overlay appears only after the restart returns.
            Symeza.ViewModel.ExplorerHandler.RestartExplorer(ViewModel.Directory);
            IsBusy = true;
            OnChanging();
            // Both handlers are attached before the worker starts, so completion is always
            // handled.
            bw.RunWorkerAsync();

        }
    }
}
