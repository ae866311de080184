/*
 * One file-system change: its time, kind, path and old name. FileProvider's watcher filter drops
 * it when either path is filtered out.
 */
namespace Symeza.Sync.IO {
    using System;
    using System.IO;

    public interface IFileChangeInformation
    {
        DateTime TimeStamp
        {
            get;
        }

        WatcherChangeTypes ChangeType
        {
            get;
        }

        string FullName
        {
            get;
        }

        string OldName
        {
            get;
        }
    }
}
