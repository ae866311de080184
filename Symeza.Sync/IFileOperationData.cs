using System;

namespace Symeza.Sync
{
    /// <summary>
    /// One change to apply on the destination provider.
    /// </summary>
    public interface IFileOperationData
    {
        ChangeType Action { get; }

        string Id { get; }

        string IdParent { get; }

        string Name { get; }

        long Size { get; }

        FileSystemType Type { get; }

        DateTime CreationTimeUtc { get; }

        DateTime LastWriteTimeUtc { get; }

        Action<FileOperationState> InfoOperationState { get; }

        /// <summary>
        /// Opens the source's content through the source provider.
        /// </summary>
        FileOpenResult Open();
    }
}
