namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The data-access configuration.
    /// </summary>
    public class DataAccessConfigurationManager
    {
        /// <summary>
        /// Gets the configured connections.
        /// </summary>
        public ConnectionInformationConfiguration ConnectionInformationConfiguration
        {
            get
            {
                return new ConnectionInformationConfiguration();
            }
        }
    }
}
