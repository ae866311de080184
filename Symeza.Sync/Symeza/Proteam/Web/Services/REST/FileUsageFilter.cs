/*
 * Combines the base room filter and paging with a file sub-filter. The default constructor leaves
 * both sub-filters as empty instances.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class FileUsageFilter : BaseFilter
    {
        public FileSubFilter FileFilter { get; set; } = new FileSubFilter();

        public FileUsageFilter()
        {
        }

        public FileUsageFilter(FileSubFilter fileFilter, RoomSubFilter roomFilter) : base(roomFilter)
        {
            FileFilter = fileFilter;
            RoomFilter = roomFilter;
        }
    }
}
