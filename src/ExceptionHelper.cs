using System;
using System.IO;
using System.Runtime.InteropServices;

using TrackIt.Utility.Common.Logging;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.COMInterop
{
    [Guid("E2595D64-515D-424B-BAC8-DAAC0DD13D66")]
    public static class ExceptionHelper
    {
        #region Methods
        /// <summary>
        /// Logs the real exception but hands the client only the generic unknown error code, hiding
        /// the detail.
        /// </summary>
        public static void HandleException(Exception ex)
        {
            Log.Error(ex);
            throw new COMBusinessInteropException(ErrorCode.UnknownError);
        }

        /// <summary>
        /// Keeps the business error's own code and message for the client after logging it.
        /// </summary>
        public static void HandleBaseException(BaseException ex)
        {
            Log.Error(ex);
            throw new COMBusinessInteropException(ex);
        }
        #endregion

        /// <summary>
        /// Handle exceptions that occur when the interop is being initialized or instantiated by writing the error to a
        /// log file. This exception must be thrown again once it's handled so that the client can be aware that the Interop
        /// failed to initialize properly.
        /// </summary>
        /// <param name="ex"></param>
        public static void HandleInitializationException(Exception ex)
        {
            // Write the exception to a known log file location
            string initializationLogLocation = Path.Combine(Path.GetTempPath(), InitializationErrorLogFile);
            // CreateText overwrites the file, so only the most recent initialization failure is
            // kept in the temp folder.
            using(StreamWriter writer = File.CreateText(initializationLogLocation))
            {
                writer.Write(ex);
                writer.Flush();
            }

            // This must be thrown again - otherwise the client will have no idea the dll is in a bad state
            throw ex;
        }

        #region Fields
        private const string InitializationErrorLogFile = "Track-It-COMBusinessInteropInitializationErrors.log";
        #endregion
    }
}
