/*
 * Carries one message raised by CallbackHandler. Its setters are internal, so only this assembly
 * fills it, and unset members keep their defaults of false, null and Information.
 */
using System;

namespace Symeza.Sync.Configuration
{
    public class MessageEventArgs : EventArgs
    {
        public enum TypeOfMessage
        {
            Information,
            Error,
            Trace,
        }
        public bool ForceStop { get; internal set; }
        public string Message { get; internal set; }
        public bool TooltipMessageOnly { get; internal set; }
        public TypeOfMessage MessageType { get; internal set; }
        public string AccountName { get; internal set; }
    }
}
