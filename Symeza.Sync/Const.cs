/*
 * Holds the namespace name that the sync code passes when creating tracers.
 */
namespace Symeza.Sync
{
    internal static class Const
    {
        internal static readonly string NameSpaceForTrace = "Symeza.Sync";
    }
}
