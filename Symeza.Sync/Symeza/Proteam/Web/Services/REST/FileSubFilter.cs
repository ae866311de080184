/*
 * File criteria for the list filters: a name, a search text, From/To bounds on validity, creation,
 * modification, deletion date and size, and optional read-only and shared flags. Every criterion
 * is nullable, so any that is left unset stays null.
 */
using System;

namespace Symeza.Proteam.Web.Services.REST
{
    public class FileSubFilter
    {
        public string Name { get; set; }

        public string Search  { get; set; }

        public DateTime? ValidFromFrom { get; set; }
        public DateTime? ValidFromTo { get; set; }

        public DateTime? ValidToFrom { get; set; }
        public DateTime? ValidToTo { get; set; }
        
        public DateTime? CreatedFrom { get; set; }
        public DateTime? CreatedTo { get; set; }

        public DateTime? ModifiedFrom { get; set; }
        public DateTime? ModifiedTo { get; set; }

        public bool? Readonly { get; set; }

        public bool? Shared { get; set; }

        public DateTime? ToBeDeletedTo { get; set; }

        public DateTime? ToBeDeletedFrom { get; set; }

        public int? SizeFrom { get; set; }

        public int? SizeTo { get; set; }
    }
}
