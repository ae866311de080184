/*
 * Filter for listing files: the base room filter, session id and paging, plus a file sub-filter
 * that starts as an empty instance.
 */
using System.Xml.Serialization;

namespace Symeza.Proteam.Web.Services.REST
{
    public class FilesFilter : BaseFilter
    {
        public FileSubFilter FileFilter { get; set; } = new FileSubFilter();

        public FilesFilter()
        {
        }

        public FilesFilter(FileSubFilter fileFilter, RoomSubFilter roomFilter) : base(roomFilter)
        {
            FileFilter = fileFilter;
            RoomFilter = roomFilter;
        }

    }
}
