/*
 * Describes one file or folder for synchronisation: its id, parent id, name, size in bytes,
 * creation and modification times, version number and version id. It also has boolean flags for
 * delete, rename, move, file and subfolder creation, read, and read-only.
 */
using System;
using System.Diagnostics;

namespace Symeza.Proteam.Web.Services.REST
{
    [DebuggerDisplay("Name: {Name} ID: {ItemId} ParentId: {ParentId}")]
    public class FileSyncItem
    {
        public Guid ItemId { get; set; }

        public Guid ParentId { get; set; }

        public bool IsFolder { get; set; }

        public string Name { get; set; }

        public long Bytes { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public bool CanDelete { get; set; }

        public bool CanRename { get; set; }

        public bool CanMove { get; set; }

        public bool CanCreateFile { get; set; }

        public bool CanCreateSubFolder { get; set; }

        public bool CanRead { get; set; }

        public bool IsReadOnly { get; set; }

        public int VersionNumber { get; set; }

        public Guid FileVersionId { get; set; }
    }
}
