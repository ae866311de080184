/*
 * Turns FileSystemWatcher events into batches delivered to a callback on a background thread.
 * Watcher events pass through HandleChanges into a FileSystemChanges queue, which drops an event
 * that matches the one queued just before it. Each addition calls StartThread, which keeps at most
 * one inform thread per watcher; that thread drains the queue through GetNextChanges, where Filter
 * can skip entries, and hands the list to the action given to Enable. When the callback returns,
 * the thread restarts itself if more events arrived. Enable must be called before anything is
 * delivered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Symeza.Sync.IO
{
    public class DirectoryWatcher : IDisposable
    {
        /// <summary>
        /// An event is dropped when Filter returns true; only events for which it returns false are
        /// delivered.
        /// </summary>
        public Func<IFileChangeInformation, bool> Filter;

        /// <summary>
        /// Returns null once the queue is empty. Example: for a queue of [A, B] where Filter(A) is
        /// true, A is discarded and B is returned.
        /// </summary>
        public IFileChangeInformation GetNextChanges()
        {
            var fileEvent = _EventData.GetNextChanges();
            if (fileEvent == null)
                return null;

            if (Filter != null)
            {
                do
                {
                    if (Filter(fileEvent)==false)
                        return fileEvent;

                    fileEvent = _EventData.GetNextChanges();
                } while (fileEvent != null);
            }

            return fileEvent;
        }

        public void ResetChanges()
        {
            // The queue is replaced, not cleared, so pending entries are lost. The inform thread
            // reads this field on every call, so it moves to the new queue.
            _EventData = new FileSystemChanges();
        }

        public DirectoryWatcher(DirectoryInfo directoryInfo, bool recursive = true)
        {
            // Construction only configures the watcher; events are not raised until Enable sets
            // EnableRaisingEvents.
            _FileSystemWatcher = new FileSystemWatcher(directoryInfo.FullName);
            _EventData = new FileSystemChanges();
            // Watch for changes in LastWrite times, and
            // the renaming of files or directories.
            _FileSystemWatcher.IncludeSubdirectories = recursive;
            _FileSystemWatcher.Renamed += FileSystemWatcherOnRenamed;
            _FileSystemWatcher.Changed += FileSystemWatcherOnChanged;
            _FileSystemWatcher.Created += FileSystemWatcherOnChanged;
            _FileSystemWatcher.Deleted += FileSystemWatcherOnChanged;
            _FileSystemWatcher.Error += FileSystemWatcherOnError;

            // Attribute-only and size-only changes are not reported.
            _FileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite
                                              | NotifyFilters.FileName
                                              | NotifyFilters.DirectoryName;
        }

        public void Enable(Action<List<IFileChangeInformation>> action)
        {
            // Resetting first keeps events that are still queued from an earlier enabled period
            // out of the new callback's batches.
            ResetChanges();
            _InformOnFileSystemEvent = action;
            _FileSystemWatcher.EnableRaisingEvents = true;
        }

        public void Disable()
        {
            // An inform thread that is already running still finishes its current batch.
            _FileSystemWatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Changes were lost (e.g. the watcher's buffer overflowed): the listener is told that the
        /// watched folder itself changed.
        /// </summary>
        private void FileSystemWatcherOnError(object sender, ErrorEventArgs errorEventArgs)
        {
            // An empty name makes FullPath the watched root. Repeated errors collapse into one
            // entry while the previous one is still queued.
            _EventData.Add(new FileSystemWatcherEventData(new FileSystemEventArgs(WatcherChangeTypes.Changed, _FileSystemWatcher.Path, string.Empty)));
            StartThread();
        }

        private void FileSystemWatcherOnRenamed(object sender, RenamedEventArgs renamedEventArgs)
        {
            HandleChanges(renamedEventArgs);
        }

        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            HandleChanges(fileSystemEventArgs);
        }

        private void HandleChanges(FileSystemEventArgs fileSystemEventArgs)
        {
            // Only Changed events are checked, so Created, Deleted and Renamed events for
            // directories are still queued.
            if (fileSystemEventArgs.ChangeType == WatcherChangeTypes.Changed)
            {
                if (Directory.Exists(fileSystemEventArgs.FullPath))
                {
                    // Neglect directory Change Events
                    return;
                }
            }
            _EventData.Add(new FileSystemWatcherEventData(fileSystemEventArgs));
            StartThread();
        }

        /// <summary>
        /// Pending changes, shared between the watcher callbacks that add entries and the inform
        /// thread that removes them.
        /// </summary>
        internal class FileSystemChanges
        {
            private readonly ConcurrentQueue<IFileChangeInformation> _QueuedInformation;

            /// <summary>
            /// Holds the newest entry only while it is still queued. It is cleared when that entry
            /// is dequeued, so the same change can be queued again after delivery.
            /// </summary>
            private IFileChangeInformation _LastEntryQueued;

            internal FileSystemChanges()
            {
                _QueuedInformation = new ConcurrentQueue<IFileChangeInformation>();
            }

            internal IFileChangeInformation GetNextChanges()
            {
                // Locking the queue makes the dequeue and the reset of _LastEntryQueued atomic
                // with respect to Add.
                lock (_QueuedInformation)
                {
                    if ((_QueuedInformation.IsEmpty == false) &&
                        (_QueuedInformation.TryDequeue(out IFileChangeInformation dequeuedEntry)))
                    {
                        // Reference comparison: the field clears only when that exact entry leaves
                        // the queue.
                        if (dequeuedEntry == _LastEntryQueued)
                            _LastEntryQueued = null;
                        return dequeuedEntry;
                    }
                    return null;
                }
            }

            internal bool IsEmpty => _QueuedInformation.IsEmpty;

            internal void Add(IFileChangeInformation info)
            {
                lock (_QueuedInformation)
                {
                    // Example: Changed(x), Changed(x) keeps one entry, but Changed(x), Renamed(y),
                    // Changed(x) keeps all three, since only the immediately preceding entry is
                    // compared.
                    if ((_LastEntryQueued == null) ||
                        (_LastEntryQueued.ChangeType != info.ChangeType) ||
                        (_LastEntryQueued.FullName != info.FullName)
                    )
                    {
                        _LastEntryQueued = info;
                        _QueuedInformation.Enqueue(info);
                    }
                }
            }
        }

        private FileSystemChanges _EventData;

        internal class FileSystemWatcherEventData : IFileChangeInformation
        {
            private readonly DateTime _TimeStamp;

            internal FileSystemEventArgs FileSystemEventData { get; private set; }

            internal FileSystemWatcherEventData(FileSystemEventArgs fileSystemEventArgs)
            {
                // Records the local time at which the handler ran.
                _TimeStamp = DateTime.Now;
                FileSystemEventData = fileSystemEventArgs;
            }

            DateTime IFileChangeInformation.TimeStamp => _TimeStamp;

            WatcherChangeTypes IFileChangeInformation.ChangeType => FileSystemEventData.ChangeType;

            string IFileChangeInformation.FullName => FileSystemEventData.FullPath;

            /// <summary>
            /// Returns the previous path for renames and the current path for every other change
            /// type.
            /// </summary>
            string IFileChangeInformation.OldName =>
                FileSystemEventData.ChangeType == WatcherChangeTypes.Renamed ? 
                    (FileSystemEventData as RenamedEventArgs)?.OldFullPath : 
                    FileSystemEventData.FullPath;
        }

        private FileSystemWatcher _FileSystemWatcher;

        private Action<List<IFileChangeInformation>> _InformOnFileSystemEvent;
        private Thread _InformThread;
        /// <summary>
        /// Static, so StartThread and the thread's cleanup serialize across all DirectoryWatcher
        /// instances, although each instance has its own _InformThread.
        /// </summary>
        static private object _LockObject = new Object();
        private void StartThread()
        {
            lock (_LockObject)
            {
                // If a thread is already running, the new event is left for it to drain or for its
                // restart check.
                if ((_InformOnFileSystemEvent != null) && (_InformThread == null))
                {
                    _InformThread = new Thread(() =>
                    {
                        // Get all Changes and Create a List
                        var fileEvent = GetNextChanges();
                        List<IFileChangeInformation> fileChangesList = null;

                        // Draining continues while events keep arriving, so one batch can contain
                        // events added during the loop.
                        for (; fileEvent != null; fileEvent = GetNextChanges())
                        {
                            if (fileChangesList == null)
                                fileChangesList = new List<IFileChangeInformation>();

                            fileChangesList.Add(fileEvent);
                        }

                        // Send List to observer
                        if (fileChangesList != null)
                            _InformOnFileSystemEvent(fileChangesList);

                        // Cleared only after the listener returns; events added during the
                        // callback start the next batch at once.
                        lock (_LockObject)
                        {
                            // StartThread is re-entered while _LockObject is held; Monitor locks
                            // are reentrant, so this does not deadlock.
                            _InformThread = null;
                            // Catches events added after the drain loop ended but before the field
                            // was cleared, whose StartThread calls returned because a thread still
                            // existed.
                            if (_EventData.IsEmpty == false)
                                StartThread();
                        }
                    });
                    _InformThread.Start();
                }
            }
        }

        public void Dispose()
        {
            // Disposes only the watcher; an inform thread that is running is not stopped.
            if (_FileSystemWatcher == null)
                _FileSystemWatcher = null;
            else _FileSystemWatcher.Dispose();
        }
    }
}
