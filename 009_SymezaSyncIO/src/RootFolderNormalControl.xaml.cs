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
        private bool _CanCancel = true;
        private bool _Cancel;
        private bool _IsBusy;
        private string _BusyContent = string.Empty;

        public RootFolderNormalControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A non-empty target must already hold databases\Synchronizer.db, and then it is adopted
        /// without copying. An empty target receives the content: it is moved when both paths share
        /// a drive root, and copied otherwise.
        /// </summary>
        private void MoveButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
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
                    string sourceFolder = Data.RegistryHandler.GetRootFolder();
                    string targetFolder = dialog.SelectedPath;
                    if (_ViewModel.HasNonHiddenFolderEntries(targetFolder))
                    {
                        if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.Combine(targetFolder, "databases"), "Synchronizer.db")))
                        {
                            
                            SelectFolderWorker(() =>
                            {
                                SetRootFolder(sourceFolder, targetFolder);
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
                        string sourceRoot = System.IO.Directory.GetDirectoryRoot(sourceFolder);
                        string targetRoot = System.IO.Directory.GetDirectoryRoot(targetFolder);
                        // This catch only covers starting the worker. Errors during the copy or
                        // move surface through RunWorkerCompleted in SelectFolderWorker.
                        try
                        {
                            if (sourceRoot == targetRoot)
                            {
                                SelectFolderWorker(() =>
                                {
                                    MoveRootFolder(sourceFolder, targetFolder);
                                });
                            }
                            else
                            {
                                SelectFolderWorker(() =>
                                {
                                    CopyRootFolder(sourceFolder, targetFolder);
                                });
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            finish = true;
                        }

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
                    _CancelMoveCommand = new RelayCommand(
                        p =>
                        {
                            // This only sets a flag. CopyFolderRecursive checks it between
                            // entries, so the file being copied still finishes.
                            _Cancel = true;
                        },
                        o =>
                        {
                            // Cancel is allowed only while copying. MoveRootFolder and
                            // SetRootFolder turn it off because a partial move or registry update
                            // cannot be undone here.
                            return _CanCancel;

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


        private Configuration _ViewModel;
        private Configuration ViewModel
        {
            get
            {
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
            if (this.ViewModel.CheckConfigurationData(out errorText))
            {
                return true;
            }
            return false;
        }

        public override bool SaveConfiguration(out string errorMessage)
        {
            bool saveGSToReg = false;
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
                this.OnChanged(true);
                Cursor = Cursors.Arrow;
                IsBusy = false;
                if (ea.Error != null)
                {
                    MessageBox.Show(LocalResources.RootFolderControlRes.ErrorChangingFolder, "PROOM Sync", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            };
            Symeza.ViewModel.ExplorerHandler.RestartExplorer(ViewModel.Directory);
            IsBusy = true;
            OnChanging();
            bw.RunWorkerAsync();

        }

        /// <summary>
        /// The old root is emptied only after the copy finishes and the registry points at the
        /// target. After a cancel, the source stays intact and any partial copy remains in the
        /// target.
        /// </summary>
        private void CopyRootFolder(string sourceFolder, string targetFolder)
        {
            _CanCancel = true;
            // copy all subfolders and files
            CopyFolderRecursive(sourceFolder, targetFolder);

            // set new root folder
            if (!_Cancel)
            {
                SetRootFolder(sourceFolder, targetFolder);
            }

            // remove old root
            if (!_Cancel)
            {
                // delete all existing folders and files
                foreach (string folder in System.IO.Directory.GetDirectories(sourceFolder))
                {
                    System.IO.Directory.Delete(folder, true);
                }
                foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
                {
                    System.IO.File.Delete(file);
                }
            }
        }

        private void CopyFolderRecursive(string sourceFolder, string targetFolder)
        {
            foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
            {
                BusyContent = file;
                if (_Cancel)
                {
                    return;
                }
                string tf = System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(file));
                // File.Copy without overwrite throws if the target file already exists.
                System.IO.File.Copy(file, tf);
                // Hidden flags are copied over by hand for both files and folders. This lets
                // HasNonHiddenFolderEntries treat the new root the same way as the old one.
                if ((new System.IO.DirectoryInfo(file).Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                {
                    System.IO.DirectoryInfo tdi = new System.IO.DirectoryInfo(tf);
                    tdi.Attributes = tdi.Attributes | System.IO.FileAttributes.Hidden;
                }
            }
            foreach (string sourceSubFolder in System.IO.Directory.GetDirectories(sourceFolder))
            {
                if (_Cancel)
                {
                    return;
                }
                string tf = System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(sourceSubFolder));
                System.IO.Directory.CreateDirectory(tf);
                if ((new System.IO.DirectoryInfo(sourceSubFolder).Attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
                {
                    System.IO.DirectoryInfo tdi = new System.IO.DirectoryInfo(tf);
                    tdi.Attributes = tdi.Attributes | System.IO.FileAttributes.Hidden;
                }
                CopyFolderRecursive(sourceSubFolder, tf);
            }
        }

        /// <summary>
        /// Moves entries one by one and leaves the old root folder itself in place. It cannot be
        /// cancelled, and a failure partway leaves entries split across both roots.
        /// </summary>
        private void MoveRootFolder(string sourceFolder, string targetFolder)
        {
            _CanCancel = false;
            // move all subfolders
            foreach (string folder in System.IO.Directory.GetDirectories(sourceFolder))
            {
                BusyContent = folder;
                System.IO.Directory.Move(folder, System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(folder)));
            }

            // move all files
            foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
            {
                BusyContent = file;
                System.IO.File.Move(file, System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(file)));
            }

            SetRootFolder(sourceFolder, targetFolder);
        }

        private void SetRootFolder(string sourceFolder, string targetFolder)
        {
            // Later calls to BusyContent and the registry write run on the worker thread, and
            // ViewModel.Directory is also set from there.
            _CanCancel = false;
            BusyContent = LocalResources.RootFolderControlRes.AdpateDate;
            ViewModel.Directory = targetFolder;
            Data.RegistryHandler.SetRootFolder(ViewModel.Directory);
            _ViewModel.AdaptFileData();
        }


    }
}
