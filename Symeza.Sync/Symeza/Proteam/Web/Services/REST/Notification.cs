/*
 * Describes a notification about a set of items, with a subject, message text, recipients and a
 * flag for sending a copy to the sender's address. Recipients.Type defaults to All, the enum's
 * first value. EmailList and ItemIds are not initialised and stay null until set.
 */
using System;
using System.Collections.Generic;

namespace Symeza.Proteam.Web.Services.REST
{
    public class Notification
    {
        public ICollection<Guid> ItemIds { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public Recipients Recipients { get; set; }

        public bool SendCopyToMyEmailAddress { get; set; }

    }

    public class Recipients
    {
        public enum RecipientType
        {
            All,
            EmailList
        }

        public RecipientType Type { get; set; }

        public ICollection<string> EmailList { get; set; }

        public Recipients()
        {
        }
    }
}
