using System;
using System.IO;
using Symeza.Sync.DataAccess;
using Symeza.Sync.IO.LocalResources;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// Moves, copies or adopts the root folder and removes account folders, for the root-folder
    /// step (the configurator's IRootFolderService and the root-folder controls). No WPF types.
    /// </summary>
    public class RootFolderService
    {
        private readonly Configuration _Configuration;
        private bool _CanCancel = true;
        private bool _Cancel;

        public RootFolderService() : this(new Configuration())
        {
        }

        internal RootFolderService(Configuration configuration)
        {
            _Configuration = configuration;
        }

        /// <summary>
        /// Only a copy can be cancelled: a partial move or registry update cannot be undone.
        /// </summary>
        internal bool CanCancel => _CanCancel;

        /// <summary>
        /// An empty folder takes the content of the root folder; a non-empty one must be a root
        /// folder itself (databases\Synchronizer.db) and is adopted.
        /// </summary>
        internal bool IsValidTarget(string targetFolder)
        {
            return !_Configuration.HasNonHiddenFolderEntries(targetFolder) ||
                File.Exists(Path.Combine(Path.Combine(targetFolder, "databases"), "Synchronizer.db"));
        }

        /// <summary>
        /// False for a target that is not valid. An existing root folder's content is moved when
        /// both paths share a drive root and copied otherwise; without one the target is just set.
        /// Status text goes to progress.
        /// </summary>
        public bool ChangeRootFolder(string targetFolder, Action<string> progress)
        {
            _Cancel = false;
            if (!IsValidTarget(targetFolder))
                return false;
            string sourceFolder = Data.RegistryHandler.GetRootFolder();
            if (_Configuration.HasNonHiddenFolderEntries(targetFolder) || !Directory.Exists(sourceFolder))
                SetRootFolder(targetFolder, progress);
            else if (Directory.GetDirectoryRoot(sourceFolder) == Directory.GetDirectoryRoot(targetFolder))
                MoveRootFolder(sourceFolder, targetFolder, progress);
            else
                CopyRootFolder(sourceFolder, targetFolder, progress);
            return true;
        }

        public void Cancel()
        {
            // This only sets a flag. CopyFolderRecursive checks it between entries, so the file
            // being copied still finishes.
            _Cancel = true;
        }

        /// <summary>
        /// Returns UserProfile\PROOM if it is missing or has no visible entries. Otherwise it tries
        /// PROOM1, PROOM2 and so on. For example, if PROOM and PROOM1 both hold files, the result
        /// is PROOM2.
        /// </summary>
        public string GetEmptyRootFolder()
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PROOM");
            if (System.IO.Directory.Exists(path))
            {
                if (_Configuration.HasNonHiddenFolderEntries(path))
                {
                    int i = 1;
                    bool ok = false;
                    do
                    {
                        path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), $"PROOM{i}");
                        // Numbered candidates are only checked for top-level files, not
                        // subfolders, so a candidate holding only folders is accepted.
                        if (System.IO.Directory.Exists(path) && System.IO.Directory.GetFiles(path).Length > 0)
                        {
                            ++i;
                        }
                        else
                        {
                            ok = true;
                        }
                    } while (!ok);
                }
            }
            return path;
        }

        /// <summary>
        /// Removes an account's folder under the root folder.
        /// </summary>
        public void DeleteFolder(string folderName)
        {
            string folder = Path.Combine(Data.RegistryHandler.GetRootFolder(), folderName);
            if (Directory.Exists(folder) && DirFile.Delete(FileSystemType.Directory, folder) != 0)
                throw new IOException(Messages.ErrorDeleteDirectory);
        }

        /// <summary>
        /// Moves the project-space folders of a root folder from before there were accounts into
        /// the folder of the account the database upgrade names "DefaultAccount".
        /// </summary>
        public void MoveFilesToDefaultAccountFolder()
        {
            string rootFolder = Data.RegistryHandler.GetRootFolder();
            string accountFolder = Directory.CreateDirectory(Path.Combine(rootFolder, "DefaultAccount")).FullName;
            foreach (string folder in Directory.GetDirectories(rootFolder))
            {
                string name = Path.GetFileName(folder);
                if (name != BaseDataService.DatabaseFolder && name != "DefaultAccount")
                    Directory.Move(folder, Path.Combine(accountFolder, name));
            }
        }

        /// <summary>
        /// The old root is emptied only after the copy finishes and the registry points at the
        /// target. After a cancel, the source stays intact and any partial copy remains in the
        /// target.
        /// </summary>
        private void CopyRootFolder(string sourceFolder, string targetFolder, Action<string> progress)
        {
            _CanCancel = true;
            // copy all subfolders and files
            CopyFolderRecursive(sourceFolder, targetFolder, progress);

            // set new root folder
            if (!_Cancel)
            {
                SetRootFolder(targetFolder, progress);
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

        private void CopyFolderRecursive(string sourceFolder, string targetFolder, Action<string> progress)
        {
            foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
            {
                progress?.Invoke(file);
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
                CopyFolderRecursive(sourceSubFolder, tf, progress);
            }
        }

        /// <summary>
        /// Moves entries one by one and leaves the old root folder itself in place. It cannot be
        /// cancelled, and a failure partway leaves entries split across both roots.
        /// </summary>
        private void MoveRootFolder(string sourceFolder, string targetFolder, Action<string> progress)
        {
            _CanCancel = false;
            // move all subfolders
            foreach (string folder in System.IO.Directory.GetDirectories(sourceFolder))
            {
                progress?.Invoke(folder);
                System.IO.Directory.Move(folder, System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(folder)));
            }

            // move all files
            foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
            {
                progress?.Invoke(file);
                System.IO.File.Move(file, System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(file)));
            }

            SetRootFolder(targetFolder, progress);
        }

        private void SetRootFolder(string targetFolder, Action<string> progress)
        {
            _CanCancel = false;
            progress?.Invoke(RootFolderControlRes.AdpateDate);
            _Configuration.Directory = targetFolder;
            Data.RegistryHandler.SetRootFolder(_Configuration.Directory);
            _Configuration.AdaptFileData();
        }
    }
}
