/*
 * Holds an error code and message for COM clients, either left empty or parsed from the code-first
 * string that COMBusinessInteropException.Message builds.
 */
using System;
using System.Runtime.InteropServices;

namespace TrackIt.Business.COMInterop
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("FD3A4948-4B46-4C67-998B-84C7A37B405A")]
    public class ErrorInfo : IErrorInfo
    {
        public const char COMErrorMessageSeparator = ',';

        public ErrorInfo()
        { }

        public ErrorInfo(string errorString)
        {
            // Splitting into at most two parts cuts only at the first comma, so "42,Bad, input"
            // gives code "42" and message "Bad, input"; text without a comma becomes the code
            // alone.
            string[] errors = errorString.Split(new char[] { COMErrorMessageSeparator }, 2);
            if (errors.Length > 0)
            {
                _errorCode = errors[0];
            }

            if (errors.Length > 1)
            {
                _message = errors[1];
            }
        }

        public string ErrorCode
        {
            get
            {
                return _errorCode;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }

        private string _errorCode = String.Empty;
        private string _message = String.Empty;
    }
}
