/*
 * Two member views. MemberInfo has an id, login name and email, and MemberInfoLight has a display
 * name, email and a role number instead of an id.
 */
using System;
using System.Diagnostics;

namespace Symeza.Proteam.Web.Services.REST
{
    [DebuggerDisplay("ID:{Id} Login:{LoginName} Email:{EMailAddress}")]
    public class MemberInfo
    {
        public Guid Id { get; set; }

        public string LoginName { get; set; }
        
        public string EMailAddress { get; set; }
    }

    [DebuggerDisplay("Name:{Name} Email:{EMailAddress}")]
    public class MemberInfoLight
    {
        public string Name { get; set; }

        public string EMailAddress { get; set; }

        public int Role { get; set; }
    }
}
