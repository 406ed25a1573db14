using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// The errors of session management.
    /// </summary>
    public static class SessionManagementErrorCode
    {
        /// <summary>
        /// An unknown login or a wrong password: {0} is the login name.
        /// </summary>
        public static readonly ErrorCode LoginFailed = new ErrorCode(100, "The login '{0}' failed: the login is unknown or the password is wrong.");

        /// <summary>
        /// The principal {0} already has an open session.
        /// </summary>
        public static readonly ErrorCode SessionAlreadyOpen = new ErrorCode(101, "'{0}' already has an open session.");
    }
}
