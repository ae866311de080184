using Microsoft.Win32;
using System.Windows;

namespace Symeza.Sync.Data
{
    public class RegistryHandler
    {
        private static string _ProomSyncKey => @"Software\SYMEZA\ProomSync";
        /// <summary>
        /// Registry.GetValue and SetValue need a full path that starts with a root hive name, so
        /// the HKEY_CURRENT_USER name is put before the relative subkey.
        /// </summary>
        private static string _RootFolderKey => $@"{Registry.CurrentUser.Name}\{_ProomSyncKey}";
        public static string GetRootFolder()
        {
            string rootFolder = string.Empty;
            // With null as the default, a missing key or value comes back null and the method
            // returns an empty string.
            var rootFolderValue = Registry.GetValue(_RootFolderKey, "RootFolder", null);
            if (rootFolderValue != null)
            {
                rootFolder = rootFolderValue.ToString();
            }
            return rootFolder;
        }

        public static void SetRootFolder(string rootFolder)
        {
            // SetValue creates the key if it is missing.
            Registry.SetValue(_RootFolderKey, "RootFolder", rootFolder);
            // Mono's file-backed registry writes a change to its file seconds later, and the other
            // processes that read the root (the service, the overlay) read only that file.
            Registry.CurrentUser.OpenSubKey(_ProomSyncKey)?.Flush();
        }

        public static void RemoveRootFolder()
        {
            using var key = Registry.CurrentUser.OpenSubKey(_ProomSyncKey, true);
            // Checking first means that when the value is absent, DeleteValue is not called and
            // cannot throw.
            if (key != null && key.GetValue("RootFolder") != null)
                key.DeleteValue("RootFolder");
        }
    }
}
