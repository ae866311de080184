/*
 * Three holders for folder listings: FolderItem for one entry with its ids, type and name,
 * FolderItemDetails for display values, and FolderRights for a set of activity codes.
 */
using System;
using System.Diagnostics;

namespace Symeza.Proteam.Web.Services.REST
{
    [DebuggerDisplay("ID:{ItemId} IsFolder:{IsFolder} Name:{Name} Size:{Size}")]
    public class FolderItem
    {
        public Guid ItemId { get; set; }
        
        public Guid VersionId { get; set; }

        public bool IsFolder { get; set; }

        public string MimeType { get; set; }

        public string Extension { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Bytes and Size are strings here, unlike the long Bytes in FileSyncItem, so a numeric
        /// value has to be parsed.
        /// </summary>
        public string Bytes { get; set; }

        public string Size { get; set; }
    }

    [DebuggerDisplay("Name:{Name} Create: {Creator}/{Created} Modified:{Modified} Size: {Size}")]
    public class FolderItemDetails
    {
        public string Name { get; set; }
        public string Creator { get; set; }
        /// <summary>
        /// The dates are strings as well and keep whatever format they were filled in with.
        /// </summary>
        public string Created { get; set; }
        public string Modified { get; set; }
        public string Bytes { get; set; }
        public string Size { get; set; }
    }

    public class FolderRights
    {
        public System.Collections.Generic.IEnumerable<int> Activities { get; set; }
    }
}
