namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// The address of a message's sender.
    /// </summary>
    public class FromAddress : MessageAddress
    {
        /// <summary>
        /// Creates the address.
        /// </summary>
        public FromAddress(string address, string displayName)
            : base(address, displayName)
        {
        }
    }
}
