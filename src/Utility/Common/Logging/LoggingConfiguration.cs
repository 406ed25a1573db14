namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Where the log is written.
    /// </summary>
    public class LoggingConfiguration
    {
        #region Fields

        private readonly string _logFilePath;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a configuration that logs to the given file.
        /// </summary>
        public LoggingConfiguration(string logFilePath)
        {
            _logFilePath = logFilePath;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the path of the log file.
        /// </summary>
        public string LogFilePath
        {
            get
            {
                return _logFilePath;
            }
        }

        #endregion
    }
}
