/*
 * Wizard step where the user picks the sync root folder and then saves it. SetDataContext must be
 * called with a Configuration before the select button is used, because the click handler reads
 * the _ViewModel field directly. A chosen folder with visible entries is accepted only if it
 * already holds databases/Synchronizer.db, and it is then written to the registry and marked as
 * existing. A folder without visible entries clears the registry root instead. SaveConfiguration
 * creates the folder, then either switches the root through RootFolderService or saves the
 * configuration data, depending on that mark.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Symeza.Sync.Data;
using Symeza.Sync.IO.LocalResources;
using Symeza.ViewModel;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// Interaction logic for RootFolderInitialControl.xaml
    /// </summary>
    public partial class RootFolderInitialControl : ConfigurationStepControl
    {
        /// <summary>
        /// True when the chosen folder already holds a database, which makes SaveConfiguration take
        /// the ChangeRootFolder path.
        /// </summary>
        private bool _ExistingFolderUsed;

        public RootFolderInitialControl()
        {
            this.InitializeComponent();
        }

        private Configuration _ViewModel;
        /// <summary>
        /// On first read, falls back to casting DataContext if SetDataContext has not filled the
        /// field, and stays null if DataContext is not a Configuration.
        /// </summary>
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


        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                bool finish = false;
                // The dialog is shown again when the chosen folder has visible entries but no
                // database file, so the user must pick another folder or cancel.
                do
                {
                    dialog.Description = LocalResources.RootFolderControlRes.SelectFolderDescription;
                    dialog.RootFolder = Environment.SpecialFolder.MyComputer;
                    dialog.ShowNewFolderButton = true;
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (_ViewModel.HasNonHiddenFolderEntries(dialog.SelectedPath))
                        {
                            // Selecting D:\Sync, for example, checks for
                            // D:\Sync\databases\Synchronizer.db.
                            string dbFilePath = System.IO.Path.Combine(System.IO.Path.Combine(dialog.SelectedPath, "databases"), "Synchronizer.db");
                            if (System.IO.File.Exists(dbFilePath))
                            {
                                MessageBox.Show(LocalResources.RootFolderControlRes.CloseExplorerInstances, "PROOM Sync", MessageBoxButton.OK, MessageBoxImage.Warning);
                                // The registry is updated as soon as the folder is selected,
                                // before any save.
                                RegistryHandler.SetRootFolder(dialog.SelectedPath);
                                this.ViewModel.Directory = dialog.SelectedPath;
                                _ExistingFolderUsed = true;
                                finish = true;
                            }
                        }
                        else
                        {
                            RegistryHandler.RemoveRootFolder();
                            this.ViewModel.Directory = dialog.SelectedPath;
                            _ExistingFolderUsed = false;
                            finish = true;
                        }
                    }
                    else
                    {
                        // Cancel leaves Directory and _ExistingFolderUsed as they were.
                        finish = true;
                    }
                } while (!finish);
            }
        }

        protected override void OnEnter()
        {
        }

        protected override bool OnBeforeLeave()
        {
            string errorText = string.Empty;
            // The error text is discarded, and only the result decides whether the step may be
            // left.
            if (this.ViewModel.CheckConfigurationData(out errorText))
            {
                return true;
            }
            return false;
        }

        public override bool SaveConfiguration(out string errorMessage)
        {
            bool saveGSToReg = false;
            bool success = true;
            errorMessage = string.Empty;
            // The folder is created before either branch runs.
            this.ViewModel.CreateFolder(this.ViewModel.Directory);
            if (_ExistingFolderUsed)
            {
                // The registry points at the chosen root folder and its index is kept.
                success = new RootFolderService(this.ViewModel).ChangeRootFolder(this.ViewModel.Directory, null);
            }
            else
            {
                // Only the result and errorMessage are passed on to the caller.
                success = this.ViewModel.SaveConfigurationData(out saveGSToReg, out errorMessage);
            }
            return success;
        }

        public override void DeleteConfiguration()
        {
            this.ViewModel.DeleteConfigurationData();
        }

        internal void SetDataContext(Configuration configuration)
        {
            this.DataContext = configuration;
            this._ViewModel = configuration;

            // If the configuration has no directory, an empty root folder suggested by
            // RootFolderService is filled in.
            if (String.IsNullOrEmpty(ViewModel.Directory))
            {
                ViewModel.Directory = new RootFolderService(configuration).GetEmptyRootFolder();
            }
        }
    }
}
