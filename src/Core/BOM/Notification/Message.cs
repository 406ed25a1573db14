using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// An e-mail message.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Gets or sets the sender.
        /// </summary>
        public FromAddress FromAddress { get; set; }

        /// <summary>
        /// Gets the recipients.
        /// </summary>
        public List<ToAddress> ToAddresses { get; } = new List<ToAddress>();

        /// <summary>
        /// Gets the copy recipients.
        /// </summary>
        public List<CcAddress> CcAddresses { get; } = new List<CcAddress>();

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Gets or sets when the message was made.
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        public List<Attachment> Attachments { get; } = new List<Attachment>();
    }
}
