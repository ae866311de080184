/*
 * Room criteria made of a name, a search text, created and modified date ranges, and member rights
 * as Guid/string pairs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Symeza.Proteam.Web.Services.REST
{
    public class RoomSubFilter
    {
        public string Name { get; set; }

        public string Search { get; set; }

        public DateTime? CreatedFrom { get; set; }
        public DateTime? CreatedTo { get; set; }

        public DateTime? ModifiedFrom { get; set; }
        public DateTime? ModifiedTo { get; set; }

        /// <summary>
        /// Starts as an empty list, so entries can be added without creating it first. Because it
        /// is a list and not a dictionary, the same Guid can appear more than once.
        /// </summary>
        public ICollection<KeyValuePair<Guid, string>> MemberRights { get; set; } = new List<KeyValuePair<Guid, string>>();
    }
}
