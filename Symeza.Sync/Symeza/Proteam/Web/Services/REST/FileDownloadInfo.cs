/*
 * Holds a file's raw bytes together with the name of its MIME type.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class FileDownloadInfo
    {
        public byte[] Content { get; set; }

        public string MimeTypeName { get; set; }
    }
}
