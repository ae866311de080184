/*
 * Defines one internal static read-only string equal to the enclosing namespace's name.
 */
namespace Symeza.Sync.IO {
    internal static class Const
    {
        internal static readonly string NameSpaceForTrace = "Symeza.Sync.IO";
    }
}
