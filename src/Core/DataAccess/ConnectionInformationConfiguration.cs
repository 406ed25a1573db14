using TrackIt.Core.Configuration;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The configured database connections.
    /// </summary>
    public class ConnectionInformationConfiguration
    {
        #region Fields

        private const string ConnectionStringSettingKey = "ConnectionString";

        #endregion

        /// <summary>
        /// Gets the default connection, from the ConnectionString setting.
        /// </summary>
        public ConnectionInformation Default
        {
            get
            {
                return new ConnectionInformation(RampComponentConfiguration.GetSetting(ConnectionStringSettingKey));
            }
        }
    }
}
