/*
 * Describes a new project space, with rights inheritance defaulting to true and hidden members to
 * false.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class CreateProjectSpaceItem
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool MembersHidden { get; set; }

        public bool InheritRights { get; set; } = true;
    }
}
