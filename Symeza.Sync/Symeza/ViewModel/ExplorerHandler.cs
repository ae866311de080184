using System;
using System.Diagnostics;

namespace Symeza.ViewModel
    {
    public class ExplorerHandler
        {
        #region Explorer handlers

        /// <summary>
        /// The folder argument is not used.
        /// </summary>
        public static void RestartExplorer(string folder = "")
            {
            // Every explorer process of this session (the user's own) is killed, then one is
            // started again.
            Process[] explorer = Process.GetProcessesByName("explorer");
            int sessionId = Process.GetCurrentProcess().SessionId;
            foreach (Process process in explorer)
                if (process.SessionId == sessionId)
                    process.Kill();

            switch (Environment.OSVersion.Version.Major)
                {
                 default:
                          Process.Start("explorer.exe");
                          break;

                }
            }
        #endregion
        }
}
