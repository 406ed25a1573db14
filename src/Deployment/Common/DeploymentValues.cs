using System;
using System.IO;

namespace TrackIt.Deployment.Common
{
    /// <summary>
    /// Folders of this installation.
    /// </summary>
    public static class DeploymentValues
    {
        #region Fields

        private static string _dataCacheDirectory = GetDataCacheDirectory("DataCache");

        #endregion

        #region Properties

        /// <summary>
        /// Gets the folder that holds the data cache, the default log among it.
        /// </summary>
        public static string DataCacheDirectory
        {
            get
            {
                return _dataCacheDirectory;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Switches the data cache to the web client's folder.
        /// </summary>
        public static void EnableWebClientDataCacheDirectory()
        {
            _dataCacheDirectory = GetDataCacheDirectory("WebClientDataCache");
        }

        private static string GetDataCacheDirectory(string folderName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TrackIt", folderName);
        }

        #endregion
    }
}
