namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// The address of a message's recipient.
    /// </summary>
    public class ToAddress : MessageAddress
    {
        /// <summary>
        /// Creates the address.
        /// </summary>
        public ToAddress(string address, string displayName)
            : base(address, displayName)
        {
        }
    }
}
