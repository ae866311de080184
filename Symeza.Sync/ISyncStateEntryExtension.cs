/*
 * Adds predicates to ISyncStateEntry that read its Version, LastSyncVersion, Name, IdParent and
 * FileState. FileState is tested as a bit set. HasRenamed and HasMoved both need the Rename bit
 * and differ only in comparing the name or the parent id, since a move is also recorded under
 * Rename.
 */
namespace Symeza.Sync
{
    internal static class ISyncStateEntryExtension
    {
        internal static bool IsDeleted(this ISyncStateEntry sse)
        {
            return (sse.Version == Synchronizer.C_DELETED);
        }

        internal static bool IsChanged(this ISyncStateEntry sse)
        {
            // A plain string comparison, so any difference counts as changed, including one
            // against an empty LastSyncVersion.
            return sse.LastSyncVersion != sse.Version;
        }

        internal static bool HasRenamed(this ISyncStateEntry sse, string lastSyncName)
        {
            return ((sse.FileState & ChangeType.Rename) == ChangeType.Rename) && (sse.Name != lastSyncName);
        }

        internal static bool HasMoved(this ISyncStateEntry sse, string lastSyncIdParent)
        {
            return ((sse.FileState & ChangeType.Rename) == ChangeType.Rename) && (sse.IdParent != lastSyncIdParent);
        }

        internal static bool HasContentChanged(this ISyncStateEntry sse)
        {
            return ((sse.FileState & ChangeType.Content) == ChangeType.Content);
        }
    }
}
