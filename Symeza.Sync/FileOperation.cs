using System;

namespace Symeza.Sync
{
    /// <summary>
    /// The operations a provider allows on an entry.
    /// </summary>
    [Flags]
    public enum FileOperation
    {
        None = 0,
        CreateFile = 1,
        CreateDirectory = 2,
        Create = CreateFile | CreateDirectory,
        Write = 4,
        Rename = 8,
        Delete = 16,
        All = Create | Write | Rename | Delete
    }
}
