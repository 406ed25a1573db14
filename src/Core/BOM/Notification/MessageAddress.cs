namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// An e-mail address of a message and the display name that goes with it.
    /// </summary>
    public abstract class MessageAddress
    {
        #region Fields

        private readonly string _address;
        private readonly string _displayName;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the address.
        /// </summary>
        protected MessageAddress(string address, string displayName)
        {
            _address = address;
            _displayName = displayName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the e-mail address.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        #endregion
    }
}
