/*
 * Holds one static string set to this assembly's namespace name.
 */
namespace Symeza.Sync.Configuration
{
    internal static class Const
    {
        internal static string NameSpaceForTrace = "Symeza.Sync.Configuration";
    }
}
