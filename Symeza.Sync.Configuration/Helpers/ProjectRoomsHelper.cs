using System;
using System.Collections.Generic;
using System.Linq;
using Symeza.Sync.DataAccess.Models;

namespace Symeza.Sync.Configuration.Helpers
{
    public static class ProjectRoomsHelper
    {
        /// <summary>
        /// Gives the space a local folder name that no other space of the list has as its name or
        /// mapped name, ignoring case: "Name (ClientName)", then with " 2", " 3", ... appended.
        /// </summary>
        public static void SetMappedName(IList<ProjectSpace> projectSpaces, ProjectSpace projectSpace)
        {
            var baseName = string.IsNullOrEmpty(projectSpace.ClientName)
                ? projectSpace.Name
                : string.Format("{0} ({1})", projectSpace.Name, projectSpace.ClientName);
            var name = baseName;
            for (var i = 2; projectSpaces.Any(p => p != projectSpace && (IsSame(p.Name, name) || IsSame(p.MappedName, name))); i++)
            {
                name = string.Format("{0} {1}", baseName, i);
            }
            projectSpace.MappedName = name;
            projectSpace.MappedNewName = name;
        }

        private static bool IsSame(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
