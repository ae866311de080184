/*
 * Event data for a synchronization error. It has a ResultError state, a message that only the
 * assembly can set, and a ForceStop flag a handler may set. The constructor starts with None, an
 * empty message and false.
 */
using System;

namespace Symeza.Sync
{
    public class SynchronizeErrorEventArgs : EventArgs
    {
        public ResultError State { get; set; }

        public SynchronizeErrorEventArgs()
        {
            State = ResultError.None;
            Message = string.Empty;
            ForceStop = false;
        }

        public String Message
        { get; internal set; }

        public override string ToString()
        {
            return string.Format("Error: {0}", this.Message);
        }

        public bool ForceStop { get; set; }
    }
}
