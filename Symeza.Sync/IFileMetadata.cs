/*
 * A read-only view of an entry as a provider reports it: identity, version, parent, name, times,
 * kind and permitted operations.
 */
using System;

namespace Symeza.Sync
{
    public interface IFileMetadata
    {
        string Id { get; }

        string Version { get; }

        string IdParent { get; }

        string Name { get; }

        DateTime CreationTimeUtc { get; }

        DateTime LastWriteTimeUtc { get; }

        FileSystemType Type { get; }

        FileOperation OperationAllowed { get; }
    }
}
