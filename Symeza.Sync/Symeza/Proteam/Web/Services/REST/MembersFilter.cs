/*
 * Member filter made of the base room filter and paging plus a list of email addresses that starts
 * empty. The second constructor passes the room sub-filter to the base.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Symeza.Proteam.Web.Services.REST
{
    public class MembersFilter : BaseFilter
    {
        public MembersSubFilter MemberFilter { get; set; } = new MembersSubFilter();

        public MembersFilter()
        {
        }

        public MembersFilter(MembersSubFilter memberFilter, RoomSubFilter roomSubFilter) : base(roomSubFilter)
        {
            MemberFilter = memberFilter;
        }        
    }

    public class MembersSubFilter 
    {
        public ICollection<string> EmailAddresses { get; set; } = new List<string>();
    }

}
