using TrackIt.Core.Credential;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// Creates ChangeManagement instances.
    /// </summary>
    public static class ChangeManagementFactory
    {
        /// <summary>
        /// Returns a ChangeManagement for the credentials.
        /// </summary>
        public static ChangeManagement GetInstance(SecurityCredentials credentials)
        {
            return new ChangeManagement();
        }
    }
}
