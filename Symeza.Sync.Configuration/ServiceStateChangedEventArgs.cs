/*
 * Carries the SynchronizeState passed to subscribers, which only this assembly can set.
 */
using System;

namespace Symeza.Sync.Configuration
{
    public class ServiceStateChangedEventArgs : EventArgs
    {
        public SynchronizeState State { get; internal set; }
    }
}
