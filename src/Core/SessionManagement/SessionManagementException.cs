using System;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// A login that failed or that already has an open session.
    /// </summary>
    [Serializable]
    public class SessionManagementException : BaseException
    {
        /// <summary>
        /// Creates the exception from a SessionManagementErrorCode and its parameters.
        /// </summary>
        public SessionManagementException(ErrorCode errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }
    }
}
