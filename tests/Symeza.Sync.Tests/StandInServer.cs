using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// Runs the remote-server stand-in (mono bin/ProomServer.exe) on a free loopback port with a
    /// temp data folder seeded from seedJson, until disposed.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _Process;

        /// <summary>The repository's bin/ folder, found above the test assembly.</summary>
        public static string BinFolder
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test assembly's base directory until a folder holds
                // Symeza.Sync.sln; reaching the file-system root leaves dir null and throws below.
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Symeza.Sync.sln")))
                    dir = dir.Parent;
                if (dir == null)
                    throw new DirectoryNotFoundException("Symeza.Sync.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
                return Path.Combine(dir.FullName, "bin");
            }
        }

        public StandInServer(string seedJson, string extraArguments = "")
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "proomserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            var seed = Path.Combine(DataFolder, "seed.json");
            File.WriteAllText(seed, seedJson);
            // The port comes from a throwaway listener bound to port 0, which is closed again
            // before the server is told to use that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Set from the output handler on a reader thread; the constructor thread waits on it.
            var ready = new ManualResetEventSlim();
            _Process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --data \"{2}\" --seed \"{3}\" {4}",
                    Path.Combine(BinFolder, "ProomServer.exe"), Port, Path.Combine(DataFolder, "data"), seed, extraArguments))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                },
            };
            // Reads every line, so the server never blocks on a full pipe.
            _Process.OutputDataReceived += (s, e) =>
            {
                // e.Data is null once the output stream ends, hence the null check before
                // StartsWith.
                if (e.Data != null && e.Data.StartsWith("listening on"))
                    ready.Set();
            };
            _Process.Start();
            _Process.BeginOutputReadLine();
            // On timeout, Dispose runs here because a throwing constructor hands no object back
            // for the caller to dispose.
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                throw new TimeoutException("ProomServer did not start");
            }
        }

        public int Port { get; }

        public string DataFolder { get; }

        /// <summary>The account URL to give the client.</summary>
        public string Url => "http://127.0.0.1:" + Port + "/Proom12";

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException if the process has already exited;
                // catching it lets the cleanup after it still run.
                _Process.Kill();
                _Process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            _Process.Dispose();
            // Delete failures are ignored, so a leftover folder never fails a test.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
