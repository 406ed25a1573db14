using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;

namespace TrackIt.Core.ClientSession
{
    /// <summary>
    /// An opened client session and its credentials.
    /// </summary>
    public class ClientSession : IClientSession
    {
        #region Fields

        private const string DefaultCultureSettingKey = "DefaultCulture";
        private const string DefaultCulture = "en-US";

        private readonly SecurityCredentials _credentials;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the session with credentials for the principal; a null culture name takes the
        /// default culture.
        /// </summary>
        public ClientSession(string token, string principalName, string fullName, string cultureName)
        {
            _credentials = new SecurityCredentials(token, principalName, fullName, cultureName ?? DefaultCultureName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the culture name of the session's principal.
        /// </summary>
        public string UserCultureName
        {
            get
            {
                return _credentials.CultureName;
            }
        }

        /// <summary>
        /// Gets the DefaultCulture setting, else en-US.
        /// </summary>
        public string DefaultCultureName
        {
            get
            {
                return RampComponentConfiguration.GetSetting(DefaultCultureSettingKey) ?? DefaultCulture;
            }
        }

        /// <summary>
        /// Gets the session's credentials.
        /// </summary>
        public SecurityCredentials ClientCredentials
        {
            get
            {
                return _credentials;
            }
        }

        /// <summary>
        /// Gets the login name of the session's principal.
        /// </summary>
        public string PrincipalName
        {
            get
            {
                return _credentials.PrincipalName;
            }
        }

        #endregion
    }
}
