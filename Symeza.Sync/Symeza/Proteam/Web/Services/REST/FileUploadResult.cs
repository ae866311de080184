/*
 * Two upload outcome holders, each of which builds its own Status in the constructor, so it reads
 * OK until changed. FileUploadInfo adds the item, version and upload ids, and FileUploadResult
 * adds a size.
 */
using System;

namespace Symeza.Proteam.Web.Services.REST
{
    public class FileUploadInfo
    {
        public FileUploadInfo()
        {
            Status = new Status();
        }

        public Status Status { get; set; }

        public Guid ItemId { get; set; }

        public Guid VersionId { get; set; }

        public Guid UploadId { get; set; }
    }

    public class FileUploadResult
    {
        public FileUploadResult()
        {
            Status = new Status();
        }
        public Status Status { get; set; }
        public long Size { get; set; }
    }
}
