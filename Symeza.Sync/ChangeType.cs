using System;

namespace Symeza.Sync
{
    /// <summary>
    /// Change flags of an entry, stored in i_filestate (the SQL tests 4 for content, 8 for delete).
    /// Seed marks an entry the sync itself wrote.
    /// </summary>
    [Flags]
    public enum ChangeType
    {
        None = 0,
        Create = 1,
        Rename = 2,
        Content = 4,
        Delete = 8,
        Seed = 16,
        MoveAndModify = Rename | Content,
        RemoveChanged = Rename | Content | Delete
    }
}
