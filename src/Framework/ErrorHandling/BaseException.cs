using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// A business error that carries its error code to the client.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        #region Fields

        private readonly ErrorCode _errorCode;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the exception with the message of the error code formatted with the parameters.
        /// </summary>
        public BaseException(ErrorCode errorCode, params object[] parameters)
            : base(errorCode.ToString(parameters))
        {
            _errorCode = errorCode;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }

        #endregion
    }
}
