/*
 * Tells how a synchronize operation ended; members start at 1, so zero is unnamed.
 */
using System;

namespace Symeza.Sync
{
    internal enum SynchronizeOperationFinished
    {
        Normal = 1,
        Exception = 2,
        CancelByUser = 3,
        ForceRefresh = 4,
    }
}
