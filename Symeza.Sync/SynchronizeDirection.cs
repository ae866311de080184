using System;

namespace Symeza.Sync
{
    /// <summary>
    /// None is 0, the default when no direction is assigned; Conflict holds both directions.
    /// </summary>
    [Flags]
    public enum SynchronizeDirection
    {
        None,
        Provider1ToProvider2,
        Provider2ToProvider1,
        Conflict
    }
}
