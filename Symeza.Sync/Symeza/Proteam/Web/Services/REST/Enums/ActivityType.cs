/*
 * Activity kinds, with All as the zero default and File as one.
 */
namespace Symeza.Proteam.Web.Services.REST.Enums
{
    public enum ActivityType
    {
        All = 0,
        File = 1
    }
}
