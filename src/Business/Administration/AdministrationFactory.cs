using TrackIt.Core.Credential;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// Creates Administration instances.
    /// </summary>
    public static class AdministrationFactory
    {
        /// <summary>
        /// Returns an Administration for the credentials.
        /// </summary>
        public static Administration GetInstance(SecurityCredentials credentials)
        {
            return new Administration();
        }
    }
}
