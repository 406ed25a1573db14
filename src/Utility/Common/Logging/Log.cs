using System;
using System.Globalization;
using System.IO;

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Appends timestamped lines to the configured log file, or to standard error before
    /// Initialize.
    /// </summary>
    public static class Log
    {
        #region Fields

        private static readonly object SyncRoot = new object();
        private static LoggingConfiguration _configuration;

        #endregion

        #region Methods

        /// <summary>
        /// Sends every later entry to the file of the configuration.
        /// </summary>
        public static void Initialize(LoggingConfiguration configuration)
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(configuration.LogFilePath));
            Directory.CreateDirectory(directory);

            lock (SyncRoot)
            {
                _configuration = configuration;
            }
        }

        /// <summary>
        /// Logs an exception.
        /// </summary>
        public static void Error(Exception exception)
        {
            Write("ERROR", exception.ToString());
        }

        /// <summary>
        /// Logs a formatted message followed by the exception.
        /// </summary>
        public static void Error(Exception exception, string format, params object[] parameters)
        {
            Write("ERROR", String.Format(CultureInfo.InvariantCulture, format, parameters) + Environment.NewLine + exception);
        }

        /// <summary>
        /// Logs a formatted informational message.
        /// </summary>
        public static void Info(string format, params object[] parameters)
        {
            Write("INFO", String.Format(CultureInfo.InvariantCulture, format, parameters));
        }

        private static void Write(string level, string text)
        {
            string line = String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, text);

            lock (SyncRoot)
            {
                if (_configuration == null)
                {
                    Console.Error.WriteLine(line);
                }
                else
                {
                    File.AppendAllText(_configuration.LogFilePath, line + Environment.NewLine);
                }
            }
        }

        #endregion
    }
}
