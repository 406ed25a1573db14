namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A phone number and extension.
    /// </summary>
    public class PhoneNumber
    {
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        public string Extension { get; set; }
    }
}
