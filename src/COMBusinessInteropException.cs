using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.Serialization;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// Carries an error code and text to COM clients as one message string, code first, so
    /// ErrorInfo can split it back apart on the separator.
    /// </summary>
    [Serializable]
    [Guid("AB628635-0B04-47C4-B639-0A0D100604E8")]
    public class COMBusinessInteropException : Exception
    {
        /// <summary>
        /// Construct a new instance of a business exception with the given error code and message parameters.
        /// </summary>
        public COMBusinessInteropException(ErrorCode errorCode, params object[] parameters)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(errorCode.Code);
            sb.Append(ErrorInfo.COMErrorMessageSeparator);
            sb.Append(errorCode.ToString(parameters));

            _message = sb.ToString();
        }

        public COMBusinessInteropException(BaseException baseException)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(baseException.ErrorCode.Code);
            sb.Append(ErrorInfo.COMErrorMessageSeparator);
            sb.Append(baseException.Message);

            _message = sb.ToString();
        }

        protected COMBusinessInteropException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            _message = info.GetString("_message");
        }

        /// <summary>
        /// Saves the code-first message with the exception's other data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_message", _message);
        }

        /// <summary>
        /// The error code and text, as one string split by ErrorInfo.COMErrorMessageSeparator.
        /// </summary>
        public override string Message
        {
            get
            {
                return _message;
            }
        }

        private string _message;
    }
}
