/*
 * Adds activity-type and file criteria to the shared room filter and paging fields. Both
 * sub-filters start as empty instances, so callers can set their fields without checking for null
 * first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Symeza.Proteam.Web.Services.REST
{
    public class ActivitiesFilter : BaseFilter
    {
        public ActivitySubFilter ActivityFilter { get; set; } = new ActivitySubFilter();

        public FileSubFilter FileFilter { get; set; } = new FileSubFilter();

        public ActivitiesFilter()
        {

        }

        /// <summary>
        /// The given sub-filters replace the defaults as passed, and the room filter goes through
        /// the base constructor.
        /// </summary>
        public ActivitiesFilter(ActivitySubFilter activityFilter, FileSubFilter fileFilter, RoomSubFilter roomFilter) : base(roomFilter)
        {
            ActivityFilter = activityFilter;
            FileFilter = fileFilter;
        }
    }

    public class ActivitySubFilter
    {
        public ICollection<int> ActivityTypes { get; set; } = new List<int>();
    }
}
