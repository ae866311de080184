/*
 * Base for the list filters, holding a room sub-filter, an optional session id and Skip/Take
 * paging values, which default to zero.
 */
using System;

namespace Symeza.Proteam.Web.Services.REST
{
    public class BaseFilter
    {
        public RoomSubFilter RoomFilter { get; set; } = new RoomSubFilter();

        public BaseFilter()
        {
        }

        public BaseFilter(RoomSubFilter roomFilter)
        {
            RoomFilter = roomFilter;
        }        

        public Guid? SessionId { get; set; }

        public int Skip { get; set; }

        public int Take { get; set; }

    }
}
