/*
 * Looks up the project-space control's texts by key in its embedded resources, building the
 * manager on first use and keeping it for later lookups.
 */
using System.Globalization;
using System.Resources;

namespace Symeza.Sync.Proom.LocalResources
{
    /// <summary>
    /// Texts of the project-space control (ProjectspaceControlRes.resx).
    /// </summary>
    internal class ProjectspaceControlRes
    {
        private static ResourceManager _ResourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return _ResourceManager ?? (_ResourceManager = new ResourceManager("Symeza.Sync.Proom.LocalResources.ProjectspaceControlRes", typeof(ProjectspaceControlRes).Assembly)); }
        }

        /// <summary>
        /// Null makes every lookup use the thread's current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string ProjectspaceGridHeader
        {
            get { return ResourceManager.GetString("ProjectspaceGridHeader", Culture); }
        }

        /// <summary>
        /// {0} of {1} project spaces selected
        /// </summary>
        internal static string ProjectspaceLabel
        {
            // A composite format with the selected count first and the total second, so 2 and 5
            // give "2 of 5 project spaces selected".
            get { return ResourceManager.GetString("ProjectspaceLabel", Culture); }
        }
    }
}
