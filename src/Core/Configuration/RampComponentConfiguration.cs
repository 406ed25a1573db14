using System.Collections;
using System.IO;

using TrackIt.Deployment.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Keeps the application settings handed to the component at initialization.
    /// </summary>
    public static class RampComponentConfiguration
    {
        #region Fields

        private const string LogFileSettingKey = "LogFile";
        private const string DefaultLogFileName = "TrackIt.log";

        private static Hashtable _settings = new Hashtable();

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the settings with a copy of the given ones.
        /// </summary>
        public static void Initialize(Hashtable applicationSettings)
        {
            _settings = new Hashtable(applicationSettings);
        }

        /// <summary>
        /// Returns the setting's value, or null when it is not set.
        /// </summary>
        public static string GetSetting(string key)
        {
            return (string)_settings[key];
        }

        /// <summary>
        /// Returns the logging configuration: the LogFile setting, else TrackIt.log in the data
        /// cache folder.
        /// </summary>
        public static LoggingConfiguration GetLoggingConfiguration()
        {
            string logFile = GetSetting(LogFileSettingKey) ?? Path.Combine(DeploymentValues.DataCacheDirectory, DefaultLogFileName);

            return new LoggingConfiguration(logFile);
        }

        #endregion
    }
}
