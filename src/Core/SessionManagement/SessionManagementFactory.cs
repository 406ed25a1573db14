namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// Creates SessionManagement instances.
    /// </summary>
    public static class SessionManagementFactory
    {
        /// <summary>
        /// Returns a new SessionManagement.
        /// </summary>
        public static SessionManagement GetInstance()
        {
            return new SessionManagement();
        }
    }
}
