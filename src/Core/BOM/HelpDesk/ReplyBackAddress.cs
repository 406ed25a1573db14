namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The e-mail address a requestor gets replies at.
    /// </summary>
    public class ReplyBackAddress
    {
        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string Address { get; set; }
    }
}
