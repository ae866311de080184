/*
 * Event data for an informational message set inside the assembly. InformationType starts as
 * OnlyMessage, and ToString prefixes the message with "Information:".
 */
using System;

namespace Symeza.Sync
{
    public class SynchronizeInformationEventArgs : System.EventArgs
    {
        public SynchronizeInformationEventArgs()
        {
            InformationType = Sync.InformationType.OnlyMessage;
        }

        public String Message
        { get; internal set; }

        public InformationType InformationType { get; internal set; }

        public override string ToString()
        {
            return string.Format("Information: {0}", this.Message);
        }
    }
}
