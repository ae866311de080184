/*
 * Starts a program under mono with stdout and stdin redirected, and adds each output line to a
 * list under a lock, since OutputDataReceived runs on another thread. Tests send commands with
 * Send, poll the collected lines with WaitForLine, and use the static Wait for any condition that
 * must become true in time; Dispose kills the process if it still runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Symeza.Sync.Tests
{
    /// <summary>
    /// One of the repository's programs (from bin/ or a copy of it), run under Mono with its output
    /// collected line by line and its input open for commands, until disposed.
    /// </summary>
    public sealed class MonoProgram : IDisposable
    {
        private readonly Process _Process;
        private readonly List<string> _Lines = new List<string>();

        /// <summary>
        /// Each argument, the program path included, is put in double quotes and joined with
        /// spaces, so a path with spaces stays one argument.
        /// </summary>
        public MonoProgram(string binFolder, string exe, params string[] arguments)
        {
            _Process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(binFolder, exe) }.Concat(arguments).Select(a => "\"" + a + "\"")))
                {
                    // Redirection needs UseShellExecute off; the program runs in its own bin
                    // folder.
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    WorkingDirectory = binFolder,
                },
                EnableRaisingEvents = true,
            };
            _Process.OutputDataReceived += (s, e) =>
            {
                // A null Data marks the end of the stream and is not recorded.
                if (e.Data != null)
                    lock (_Lines)
                        _Lines.Add(e.Data);
            };
            _Process.Start();
            // Asynchronous reading can only begin after Start.
            _Process.BeginOutputReadLine();
        }

        public void Send(string command)
        {
            _Process.StandardInput.WriteLine(command);
        }

        /// <summary>
        /// Waits for an output line, from the first line printed after `after` on.
        /// </summary>
        public string WaitForLine(Func<string, bool> match, int after = 0, int seconds = 60)
        {
            // after is a count of lines to skip, so passing an earlier LineCount ignores older
            // output. Each poll searches under the lock.
            string line = null;
            Wait(() =>
            {
                lock (_Lines)
                    line = _Lines.Skip(after).FirstOrDefault(match);
                return line != null;
            }, seconds, () => "no such line in:\n" + string.Join("\n", Lines));
            return line;
        }

        public int LineCount
        {
            get { lock (_Lines) return _Lines.Count; }
        }

        public IReadOnlyList<string> Lines
        {
            // Returns a copy, so a caller can read it while output keeps arriving.
            get { lock (_Lines) return _Lines.ToList(); }
        }

        public bool HasExited => _Process.HasExited;

        public int Id => _Process.Id;

        /// <summary>
        /// Polls every 200 ms and checks the condition before the clock, so a condition already
        /// true returns at once. failure is called only on timeout, and its text becomes the
        /// TimeoutException message.
        /// </summary>
        public static void Wait(Func<bool> condition, int seconds, Func<string> failure)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException(failure());
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            try
            {
                // The process can end between this check and Kill; the InvalidOperationException
                // that can follow is caught below.
                if (!_Process.HasExited)
                {
                    _Process.Kill();
                    _Process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            _Process.Dispose();
        }
    }
}
