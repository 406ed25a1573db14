using System;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// A help desk error, with a HelpDeskErrorCode.
    /// </summary>
    [Serializable]
    public class HelpDeskException : BaseException
    {
        /// <summary>
        /// Creates the exception from a HelpDeskErrorCode and its parameters.
        /// </summary>
        public HelpDeskException(ErrorCode errorCode, params object[] parameters)
            : base(errorCode, parameters)
        {
        }
    }
}
