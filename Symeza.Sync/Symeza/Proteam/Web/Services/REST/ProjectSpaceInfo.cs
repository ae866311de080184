/*
 * Summaries of a project space: id, name, description, linked item id, lock flag and an optional
 * length. ProjectSpaceInfoWithClient repeats those fields and adds the client's name and id. The
 * two classes share no base type, so a change to one is not carried over to the other.
 * ProjectSpaceReferenceInfo holds just a name and a link.
 */
using System;
using System.Diagnostics;

namespace Symeza.Proteam.Web.Services.REST
{
    [DebuggerDisplay("ID:{Id} Name:{Name} ItemId:{ItemId} Locked:{IsLocked}")]
    public class ProjectSpaceInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid ItemId { get; set; }

        public bool IsLocked { get; set; }

        public long? Length { get; set; }
    }

    [DebuggerDisplay("ID:{Id} Name:{Name} ItemId:{ItemId} Locked:{IsLocked} Client: {ClientName}")]
    public class ProjectSpaceInfoWithClient
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsLocked { get; set; }

        public string ClientName { get; set; }

        public Guid ClientId { get; set; }

        public Guid ItemId { get; set; }

        public long? Length { get; set; }
    }

    public class ProjectSpaceReferenceInfo
    {
        public string Name { get; set; }

        public string Link { get; set; }
    }
}
