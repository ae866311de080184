/*
 * Sets an optional user role for the listed project spaces.
 */
using System;

namespace Symeza.Proteam.Web.Services.REST
{
    public class UpdateMemberProjectSpacesRightsRequest
    {
        public int? UserRole { get; set; }

        public Guid[] ProjectSpaceIds { get; set; }
    }
}
