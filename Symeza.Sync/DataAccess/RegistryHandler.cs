using Microsoft.Win32;
using Symeza.Sync.DataAccess.Interfaces;

namespace Symeza.Sync.DataAccess
{
    public class RegistryHandler : IRegistryHandler
    {
        private const string PROOM_SYNC_KEY = @"Software\SYMEZA\ProomSync";

        /// <summary>
        /// The full path including the HKEY_CURRENT_USER root is needed because Registry.GetValue
        /// and Registry.SetValue take a complete key name.
        /// </summary>
        private string RootFolderKey => Registry.CurrentUser.Name + @"\" + PROOM_SYNC_KEY;

        public string GetRootFolder()
        {
            // Returns null when either the key or the value is missing.
            return Registry.GetValue(RootFolderKey, "RootFolder", null)?.ToString();
        }

        public void SetRootFolder(string rootFolder)
        {
            // Creates the key if it does not exist.
            Registry.SetValue(RootFolderKey, "RootFolder", rootFolder);
            // Mono's file-backed registry writes a change to its file seconds later, and the other
            // processes that read the root (the service, the overlay) read only that file.
            Registry.CurrentUser.OpenSubKey(PROOM_SYNC_KEY)?.Flush();
        }

        public void RemoveRootFolder()
        {
            // The key is opened writable so that the value can be deleted; a missing key or value
            // leaves the registry unchanged.
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(PROOM_SYNC_KEY, true);
            if (key?.GetValue("RootFolder") != null)
            {
                key.DeleteValue("RootFolder");
            }
        }
    }
}
