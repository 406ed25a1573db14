namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// The address of a message's copy recipient.
    /// </summary>
    public class CcAddress : MessageAddress
    {
        /// <summary>
        /// Creates the address.
        /// </summary>
        public CcAddress(string address, string displayName)
            : base(address, displayName)
        {
        }
    }
}
