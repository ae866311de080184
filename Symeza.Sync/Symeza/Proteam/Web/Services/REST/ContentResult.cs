/*
 * Pairs an item id with a Status that the constructor creates, so Status starts as OK rather than
 * null.
 */
using System;

namespace Symeza.Proteam.Web.Services.REST
{
    public class ContentResult
    {
        public Guid ItemId { get; set; }

        public Status Status { get; set; }

        public ContentResult()
        {
            Status = new Status();
        }
    }
}
