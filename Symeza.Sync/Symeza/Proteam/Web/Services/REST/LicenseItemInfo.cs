/*
 * A license entry with its type, quantity and usage.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public class LicenseItemInfo
    {
        public string Type { get; set; }
        public long Quantity { get; set; }
        public long Usage { get; set; }
    }
}
