using System;
using System.Globalization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Identifies an error for clients and formats its message from parameters.
    /// </summary>
    public class ErrorCode
    {
        #region Fields

        /// <summary>
        /// The error a client sees when the real cause is hidden from it.
        /// </summary>
        public static readonly ErrorCode UnknownError = new ErrorCode(1, "An unknown error occurred.");

        /// <summary>
        /// A row asked for by id or name is absent: {0} names the kind, {1} the id or name.
        /// </summary>
        public static readonly ErrorCode ObjectNotFound = new ErrorCode(2, "The {0} '{1}' was not found.");

        private readonly int _code;
        private readonly string _messageFormat;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an error code with its composite message format.
        /// </summary>
        public ErrorCode(int code, string messageFormat)
        {
            _code = code;
            _messageFormat = messageFormat;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the numeric code.
        /// </summary>
        public int Code
        {
            get
            {
                return _code;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Formats the message with the given parameters.
        /// </summary>
        public string ToString(params object[] parameters)
        {
            return String.Format(CultureInfo.CurrentCulture, _messageFormat, parameters);
        }

        #endregion
    }
}
