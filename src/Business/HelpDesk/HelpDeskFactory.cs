using TrackIt.Core.Credential;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Creates HelpDesk instances.
    /// </summary>
    public static class HelpDeskFactory
    {
        /// <summary>
        /// Returns a HelpDesk for the credentials.
        /// </summary>
        public static HelpDesk GetInstance(SecurityCredentials credentials)
        {
            return new HelpDesk();
        }
    }
}
