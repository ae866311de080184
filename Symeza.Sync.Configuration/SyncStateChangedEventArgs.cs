using System;

namespace Symeza.Sync.Configuration
{
    /// <summary>
    /// Carries the step passed to SetSyncItemState.
    /// </summary>
    public class SyncStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Текущий шаг синхронизации 
        /// </summary>
        public SyncOperationStep Step { get; set; }
    }
}
