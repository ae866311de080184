using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Symeza.ProSystem.Trace;
using System.Runtime.InteropServices;

namespace Symeza.Sync.Service
{
    /// <summary>
    /// Entry point: enforces a single instance, starts the local message server, registers for
    /// restart and then runs synchronisation until the configurator goes away.
    /// </summary>
    static class Program
    {
        private static readonly PTracer Log = PTrace.getTracer(Const.NameSpaceForTrace, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern uint RegisterApplicationRestart(string pwzCommandLine, RestartFlags dwFlags);
        private const int WM_QUERYENDSESSION = 0x11;
        private const int ENDSESSION_CLOSEAPP = 0x1;
        private const int WM_ENDSESSION = 0x16;

        static void Main(string[] args)
        {
            PTrace.SetNewTraceConfiguration(1,3, 1, false);

            if (CanStart())
            {
                RunProgram(args);
            }
        }

        private static bool CanStart()
        {
            // If the process list cannot be read, start is refused rather than risking a second
            // instance.
            if (TryGetCurrentProgramProcesses(out string processName, out Process[] processes))
            {
                return !InstanceIsAlreadyRunning(processName, processes);
            }
            else
                return false;
        }

        private static void RunProgram(string[] args)
        {
            // The message server starts first so a later duplicate launch can reach this instance.
            StartIPCServer();
            RegisterApplicationRestartIfNeeded();
            WaitOnStartup();
            // Hooked only after startup steps, so failures before this point go through their own
            // handlers.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Synchronization synchronization = new Synchronization();

            // Message handling is bound to the synchronisation object before Run blocks the
            // thread.
            IPCModule.ConfigureIPCMessage(synchronization);
            synchronization.Run(args);
        }

        private static bool TryGetCurrentProgramProcesses(out string processName, out Process[] processes)
        {
            try
            {
                processName = Process.GetCurrentProcess().ProcessName;
                processes = Environment.OSVersion.Platform == PlatformID.Win32NT ? Process.GetProcessesByName(processName) : GetProcessesByProgram(processName);
                // Copies started after this one are left out (the later pid at the same time), so of
                // two copies launched together the first keeps running.
                var current = Process.GetCurrentProcess();
                processes = processes?.Where(p => p.StartTime < current.StartTime || p.StartTime == current.StartTime && p.Id <= current.Id).ToArray();
            }
            catch (Exception e)
            {
                HandleException(e);
                processName = null;
                processes = null;
                return false;
            }
            // Guarantees a non-null array so the length check needs no null test.
            processes = processes ?? Array.Empty<Process>();

            return true;
        }

        /// <summary>
        /// Under Mono every other managed process is named after the runtime, so instances of this
        /// program are the processes of this runtime whose assembly (the first argument after the
        /// runtime's options) is this program's exe.
        /// </summary>
        private static Process[] GetProcessesByProgram(string processName)
        {
            string runtime = Process.GetCurrentProcess().MainModule.FileName;
            return Process.GetProcesses().Where(p =>
            {
                try
                {
                    string assembly = File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0').Skip(1).FirstOrDefault(a => !a.StartsWith("-"));
                    return Path.GetFileName(assembly) == processName + ".exe" && p.MainModule.FileName == runtime;
                }
                catch (Exception e) when (e is IOException || e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
                {
                    return false;
                }
            }).ToArray();
        }

        private static bool InstanceIsAlreadyRunning(string processName, Process[] runningProcesses)
        {
            // The current process is among those returned, so more than one means a copy started
            // before this one already runs.
            if (runningProcesses.Length > 1)
            {
                Log.Error($@"The process {processName} is already running. Therefore we will stop this instance.");

                try
                {
                    // Notifies the running instance of this launch attempt; a failure is logged
                    // and this copy still exits.
                    IPCModule.StartIPCClientAndSendMessage();
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
                return true;
            }
            else
                return false;
        }

        private static void StartIPCServer()
        {
            try
            {
                IPCModule.StartIPCServer();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private static void RegisterApplicationRestartIfNeeded()
        {
            var osVersion = Environment.OSVersion;

            // Windows Vista and later; other systems have no kernel32 to register with
            if (osVersion.Platform == PlatformID.Win32NT && osVersion.Version.Major >= 6)
            {
                try
                {
                    // If you do not supply the restartCommandLine argument (the value of pwzCommandLine is NULL), the pwzCommandLine string is taken from the application command line.
                    Marshal.ThrowExceptionForHR((int)RegisterApplicationRestart(null, RestartFlags.NONE));   // restart only when killed
                }
                catch (Exception e)
                {
                    HandleException(e);
                    // Rethrown so a failed registration stops startup instead of running without
                    // restart support.
                    throw;
                }
            }
        }

        // This whole code is useful for debugging purposes. Manually set the 'PROOM_WAIT_ON_START' environment variable to 'true' and debug the application
        // by attaching a debugger to the startup process.
        private static void WaitOnStartup()
        {
            var waitOnStartup = GetVariableWaitOnStartup();

            // Polls once a second while the variable holds any non-empty value, so clearing it
            // releases startup.
            while (waitOnStartup)
            {
                Thread.Sleep(1000);
                waitOnStartup = GetVariableWaitOnStartup();
            }
        }

        private static bool GetVariableWaitOnStartup()
        {
            bool ret;

            try
            {
                ret = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROOM_WAIT_ON_START"));
            }
            catch (Exception e)
            {
                HandleException(e);
                return false;
            }

            return ret;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                HandleException(exception);
            }
            else
            {
                HandleExceptionObject(e.ExceptionObject);
            }
        }

        private static void HandleException(Exception e)
        {
            using (PTracer.MethodTracer methodTracer = Log.GetMethodTracer())
            {
                methodTracer.TraceException(e);
            }
        }

        private static void HandleExceptionObject(object e)
        {
            using (PTracer.MethodTracer methodTracer = Log.GetMethodTracer())
            {
                methodTracer.Error(e);
            }
        }
    }
}
