namespace TrackIt.Core.Credential
{
    /// <summary>
    /// Who a client session acts for.
    /// </summary>
    public class SecurityCredentials
    {
        #region Fields

        private readonly string _token;
        private readonly string _principalName;
        private readonly string _fullName;
        private readonly string _cultureName;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the credentials of an opened session.
        /// </summary>
        public SecurityCredentials(string token, string principalName, string fullName, string cultureName)
        {
            _token = token;
            _principalName = principalName;
            _fullName = fullName;
            _cultureName = cultureName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the session's random token.
        /// </summary>
        public string Token
        {
            get
            {
                return _token;
            }
        }

        /// <summary>
        /// Gets the login name of the principal.
        /// </summary>
        public string PrincipalName
        {
            get
            {
                return _principalName;
            }
        }

        /// <summary>
        /// Gets the principal's full name.
        /// </summary>
        public string FullName
        {
            get
            {
                return _fullName;
            }
        }

        /// <summary>
        /// Gets the principal's culture name.
        /// </summary>
        public string CultureName
        {
            get
            {
                return _cultureName;
            }
        }

        #endregion
    }
}
