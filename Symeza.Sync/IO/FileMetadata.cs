/*
 * Holds one local entry's metadata behind IFileMetadata, with setters open only inside this
 * assembly, and works out the entry's permitted operations from its type alone.
 */
using System;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// Full information about the file (path and creation time)
    /// </summary>
    public class FileMetadata : IFileMetadata
    {
        public string Id { get; internal set; }
        public string Version { get; internal set; }
        public string IdParent { get; internal set; }
        public string Name { get; internal set; }
        /// <summary>
        /// FullName is internal, so code outside this assembly cannot read the entry's path from
        /// here.
        /// </summary>
        internal string FullName { get; set; }
        public DateTime CreationTimeUtc { get; internal set; }
        public DateTime LastWriteTimeUtc { get; internal set; }
        public FileSystemType Type { get; internal set; }
       
        /// <summary>
        /// Files allow create, delete and modify; folders allow everything; any other type allows
        /// nothing.
        /// </summary>
        public Symeza.Sync.FileOperation OperationAllowed
        {
            get
            {
                switch (Type)
                {
                    // Rename is left out for files: Create | Delete | Write is 3 | 16 | 4 = 23,
                    // while a folder's All is 31.
                    case FileSystemType.File:
                        return Symeza.Sync.FileOperation.Create | Symeza.Sync.FileOperation.Delete | Symeza.Sync.FileOperation.Write;
                    case FileSystemType.Directory:
                        return Symeza.Sync.FileOperation.All;
                    default:
                        return Symeza.Sync.FileOperation.None;
                }
            }
        }

        public override string ToString()
        {
            // The Id appears after the AccessInfoId label, followed by the parent id, version and
            // name.
            return "AccessInfoId: " + Id + " Parent: " + IdParent + " Vers: " + Version + " Name: " + Name;
        }
    }

}
