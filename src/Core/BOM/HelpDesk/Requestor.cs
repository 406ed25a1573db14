using System;

using TrackIt.Core.BOM.Administration;
using TrackIt.Utility.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Who asked for a work order, and how to reach them.
    /// </summary>
    public class Requestor
    {
        /// <summary>
        /// Gets or sets the user, when the requestor is a known one.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the address replies go back to.
        /// </summary>
        public ReplyBackAddress ReplyBack { get; } = new ReplyBackAddress();

        /// <summary>
        /// Gets the phone.
        /// </summary>
        public PhoneNumber Phone { get; } = new PhoneNumber();

        /// <summary>
        /// Gets or sets the date the request was entered.
        /// </summary>
        public DateTime? EnteredDate { get; set; }

        /// <summary>
        /// Returns whether an e-mail address is known: the user's, else the reply-back address.
        /// </summary>
        public bool TryGetEmailAddress(out string emailAddress)
        {
            emailAddress = User != null && User.EmailAddress.IsNotEmptyOrNullString() ? User.EmailAddress : ReplyBack.Address;

            return emailAddress.IsNotEmptyOrNullString();
        }
    }
}
