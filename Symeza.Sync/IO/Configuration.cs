using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Symeza.Sync.DataAccess;
using Symeza.Sync.IO.LocalResources;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// The root folder as the root-folder step edits it: checks a candidate folder, stores the
    /// choice in the registry and points the local index at it. No WPF types, so it runs anywhere.
    /// </summary>
    public class Configuration : INotifyPropertyChanged
    {
        private string _Directory = Data.RegistryHandler.GetRootFolder();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Directory
        {
            get { return _Directory; }
            set
            {
                if (_Directory != value)
                {
                    _Directory = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Directory)));
                }
            }
        }

        /// <summary>
        /// True for a missing or empty folder; otherwise message tells what it holds.
        /// </summary>
        public static bool DirectoryIsEmpty(string directory, out string message)
        {
            message = string.Empty;
            if (!System.IO.Directory.Exists(directory))
                return true;
            if (System.IO.Directory.EnumerateFiles(directory).Any())
                message = Messages.DirectoryContainsFiles;
            else if (System.IO.Directory.EnumerateDirectories(directory).Any())
                message = Messages.DirectoryContainsSubDirectory;
            return message.Length == 0;
        }

        public bool HasNonHiddenFolderEntries(string directory)
        {
            return System.IO.Directory.Exists(directory) &&
                new DirectoryInfo(directory).EnumerateFileSystemInfos().Any(entry => (entry.Attributes & FileAttributes.Hidden) == 0);
        }

        public bool CheckConfigurationData(out string error)
        {
            error = string.IsNullOrEmpty(Directory) ? Messages.NoConfiguration : string.Empty;
            return error.Length == 0;
        }

        public void CreateFolder(string folder)
        {
            System.IO.Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Tells the local index (the database ProviderFactory's "Provider1" opens) that the root
        /// folder now in the registry is its folder, so the provider keeps the index instead of
        /// starting afresh.
        /// </summary>
        public void AdaptFileData()
        {
            var dataService = new DataAccessFactory().GetFileSyncDataService("Provider1");
            dataService.CheckDb();
            dataService.SaveValue(FileProvider.SyncFolderKey, Data.RegistryHandler.GetRootFolder());
            dataService.ClearAllPools();
        }

        /// <summary>
        /// Stores the chosen folder as root folder in the registry (saveGSToReg).
        /// </summary>
        public bool SaveConfigurationData(out bool saveGSToReg, out string error)
        {
            saveGSToReg = false;
            error = string.Empty;
            try
            {
                Data.RegistryHandler.SetRootFolder(Directory);
                saveGSToReg = true;
                return true;
            }
            catch (Exception)
            {
                error = Messages.ErrorSaveConfiguration;
                return false;
            }
        }

        public void DeleteConfigurationData()
        {
            Data.RegistryHandler.RemoveRootFolder();
        }
    }
}
