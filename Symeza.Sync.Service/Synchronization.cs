/*
 * Drives the program from start-up to shutdown. Run makes sure a logon shortcut exists, builds the
 * configuration service and launches the configuration program found beside this exe. It then
 * polls every 100 ms until that program connects, and after that until it goes away or a close is
 * asked for. StopFlag is the shared signal, set by the configuration service's close callback and
 * read by both loops. Stop runs from finally on every path.
 */
using System;
using Symeza.ProSystem.Trace;
using Symeza.Sync.Service;
using Symeza.Sync.Service.LocalResources;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

using System.IO;
using IWshRuntimeLibrary;

namespace Symeza.Sync.Service
{
    public class Synchronization
    {
        private static readonly PTracer Log = PTrace.getTracer(Const.NameSpaceForTrace, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IConfigurationService _ConfigurationService;
        private QueryService _QueryService;
        /// <summary>
        /// Set only through the callback assigned in InitializeSyncService and never cleared.
        /// </summary>
        bool StopFlag;

        public void Run(string[] args)
        {
            using (PTracer.MethodTracer methodTracer = Log.GetMethodTracer(args))
            {
                try
                {
                    CreateAutostartEntry();

                    InitializeSyncService();

                    StartConfigurator();

                    methodTracer.Trace("Wait for configuration program");

                    // If a close comes before the configurator connects, no query service is built
                    // and control goes straight to Stop.
                    if (WaitConfigurator())
                    {
                        methodTracer.Trace("Configuration program has connected");

                        var synchronizerDataService = ConfigurationService.DataAccessFactory.GetSynchronizerDataService();
                        var proomSyncDataService = ConfigurationService.DataAccessFactory.GetProomSyncDataService();

                        _QueryService = new QueryService(synchronizerDataService, proomSyncDataService);
                        methodTracer.Trace("Query service was created");

                        methodTracer.Trace("Proom.sync is running");
                        Run();
                    }
                }
                catch (Exception generalException)
                {
                    methodTracer.TraceException(generalException);
                }
                finally
                {
                    methodTracer.Trace("Finalize");
                    // Runs on every exit from the try, including a failed start and an early stop.
                    Stop();
                }
            }
        }

        private void InitializeSyncService()
        {
            // The callback only raises StopFlag. The actual stopping is left to the polling loops
            // and to Stop.
            _ConfigurationService = new ConfigurationService()
            {
                CloseIsInitiated = () => StopFlag = true,
            };
        }

        public static void StartConfigurator()
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var configPath = Path.Combine(path, "Symeza.Sync.Configuration.exe");

            ProcessStartInfo info = new ProcessStartInfo(configPath);
            info.WorkingDirectory = path;
            // Process.Start may return null, hence the null check. The returned process object is
            // disposed at once, so nothing waits on or tracks the configurator.
            Process.Start(info)?.Dispose();
        }

        private void CreateAutostartEntry()
        {

            try
            {
                DirectoryInfo userStartupFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Startup));

                var path = Path.Combine(userStartupFolder.FullName, "ProomSync.lnk");
                // An existing ProomSync.lnk in the user's Startup folder means nothing more is
                // done.
                if (System.IO.File.Exists(path))
                {
                    return;
                }

                DirectoryInfo commonStartupFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
                foreach (FileInfo installedFile in commonStartupFolder.GetFiles())
                {
                    // A name that contains PROOM in any letter case, such as Proom Sync.lnk, in
                    // the all-users Startup folder also counts as an entry, so no per-user
                    // shortcut is added.
                    if (installedFile.Name.ToUpper().Contains("PROOM"))
                    {
                        return;
                    }
                }

                var wshShell = new WshShell();
                // The shortcut points at Symeza.Sync.Service.exe in this assembly's folder and
                // uses its icon. It is written to disk only by Save.
                IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(path);

                var workDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                shortcut.TargetPath = Path.Combine(workDir, "Symeza.Sync.Service.exe");
                shortcut.WorkingDirectory = workDir;
                shortcut.IconLocation = shortcut.TargetPath;
                shortcut.Save();
            }
            catch (Exception e)
            {
                // Failures are only traced, and start-up goes on without the shortcut.
                Log.TraceException(e);
            }
        }

        public void Stop()
        {
            using (PTracer.MethodTracer methodTracer = Log.GetMethodTracer())
            {
                try
                {
                    if (_ConfigurationService != null)
                    {
                        // The configurator is told before and after the stop. ShowMessage traces
                        // its own failures, so a lost callback does not block stopping.
                        ShowMessage(Messages.ServiceStopping);

                        _ConfigurationService.Stop(StopMode.All);
                        ShowMessage(Messages.ServiceIsStopped);
                        ((IDisposable)_ConfigurationService).Dispose();
                        // Cleared so that a second Stop finds nothing to do.
                        _ConfigurationService = null;
                    }
                    _QueryService = null;
                }
                catch (Exception generalException)
                {
                    methodTracer.TraceException(generalException);
                }
            }
        }

        public void ProcessAnotherAttemptToStartSyncApp()
        {
            // Needs _ConfigurationService to be set and to be a ConfigurationService. The new
            // attempt is reported through the configurator's callback.
            var callback = ((ConfigurationService)_ConfigurationService).GetCallback();
            CallbackWrapper.ProcessAnotherAttemptToStartSyncApp(callback);
        }

        private void ShowMessage(string message)
        {
            using (PTracer.MethodTracer methodTracer = Log.GetMethodTracer(message))
            {
                try
                {
                    var callback = ((ConfigurationService)_ConfigurationService).GetCallback();
                    CallbackWrapper.ShowMessage(callback, message);
                }
                catch (Exception generalException)
                {
                    methodTracer.TraceException(generalException);
                }
            }
        }

        private bool WaitConfigurator()
        {
            // Has no time limit; only StopFlag ends the wait early.
            while (!_ConfigurationService.IsAlive())
            {
                if (StopFlag)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private void Run()
        {
            while (_ConfigurationService.IsAlive())
            {
                if (StopFlag)
                    return;
                Thread.Sleep(100);
            }
        }
    }
}
