/*
 * The kinds of entry a provider reports; Unknown is the default value.
 */
namespace Symeza.Sync
{
    public enum FileSystemType
    {
        Unknown,
        File,
        Directory
    }
}
