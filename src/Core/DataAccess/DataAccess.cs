namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Entry point to the data-access settings.
    /// </summary>
    public static class DataAccess
    {
        /// <summary>
        /// Gets the data-access configuration read from the current settings.
        /// </summary>
        public static DataAccessConfigurationManager ConfigurationManager
        {
            get
            {
                return new DataAccessConfigurationManager();
            }
        }
    }
}
