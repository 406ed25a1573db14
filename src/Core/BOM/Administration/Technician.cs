using TrackIt.Utility.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A technician of the help desk.
    /// </summary>
    public class Technician
    {
        /// <summary>
        /// Gets or sets the login name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Returns whether the technician has an e-mail address, and the address.
        /// </summary>
        public bool TryGetEmailAddress(out string emailAddress)
        {
            emailAddress = EmailAddress;

            return emailAddress.IsNotEmptyOrNullString();
        }
    }
}
