/*
 * Event data wrapping an exception. ToString formats the exception's own ToString text after
 * "Exception:".
 */
using System;

namespace Symeza.Sync
{
    public class SynchronizeExceptionArgs : System.EventArgs
    {
        public Exception Exception
        { get; internal set; }

        public override string ToString()
        {
            return string.Format("Exception: {0}", this.Exception.ToString());
        }
    }
}
