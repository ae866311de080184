/*
 * Holds a single download URL.
 */
using Symeza.Proteam.Web.Services.REST;

namespace Symeza.Proteam.Web.Services.REST
{
    public class DownloadInfo
    {
        public string Url { get; set; }
    }
}
