namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// One database connection's settings.
    /// </summary>
    public class ConnectionInformation
    {
        #region Fields

        private readonly string _connectionString;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the connection information from its connection string.
        /// </summary>
        public ConnectionInformation(string connectionString)
        {
            _connectionString = connectionString;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }

        #endregion
    }
}
