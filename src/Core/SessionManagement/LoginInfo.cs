using TrackIt.Core.Security;

namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// What a client gives to open a session.
    /// </summary>
    public class LoginInfo
    {
        #region Fields

        private readonly string _applicationName;
        private readonly string _loginName;
        private readonly string _loginPassword;
        private readonly string _impersonationLoginName;
        private readonly string _impersonationLoginPassword;
        private readonly LoginType _loginType;
        private readonly AuthenticationType _authenticationType;
        private readonly bool _closeExistingSession;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the login information of an account that logs in as itself.
        /// </summary>
        public LoginInfo(string applicationName, string loginName, string loginPassword, LoginType loginType, AuthenticationType authenticationType, bool closeExistingSession)
            : this(applicationName, loginName, loginPassword, null, null, loginType, authenticationType, closeExistingSession)
        {
        }

        /// <summary>
        /// Creates the login information of an integration account that impersonates another
        /// login.
        /// </summary>
        public LoginInfo(string applicationName, string loginName, string loginPassword, string impersonationLoginName, string impersonationLoginPassword,
                         LoginType loginType, AuthenticationType authenticationType, bool closeExistingSession)
        {
            _applicationName = applicationName;
            _loginName = loginName;
            _loginPassword = loginPassword;
            _impersonationLoginName = impersonationLoginName;
            _impersonationLoginPassword = impersonationLoginPassword;
            _loginType = loginType;
            _authenticationType = authenticationType;
            _closeExistingSession = closeExistingSession;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the calling application.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return _applicationName;
            }
        }

        /// <summary>
        /// Gets the login name.
        /// </summary>
        public string LoginName
        {
            get
            {
                return _loginName;
            }
        }

        /// <summary>
        /// Gets the clear password of the login.
        /// </summary>
        public string LoginPassword
        {
            get
            {
                return _loginPassword;
            }
        }

        /// <summary>
        /// Gets the name of the impersonated login.
        /// </summary>
        public string ImpersonationLoginName
        {
            get
            {
                return _impersonationLoginName;
            }
        }

        /// <summary>
        /// Gets the clear password of the impersonated login.
        /// </summary>
        public string ImpersonationLoginPassword
        {
            get
            {
                return _impersonationLoginPassword;
            }
        }

        /// <summary>
        /// Gets the kind of account.
        /// </summary>
        public LoginType LoginType
        {
            get
            {
                return _loginType;
            }
        }

        /// <summary>
        /// Gets how the login is authenticated.
        /// </summary>
        public AuthenticationType AuthenticationType
        {
            get
            {
                return _authenticationType;
            }
        }

        /// <summary>
        /// Gets whether an open session of the same principal is closed instead of failing.
        /// </summary>
        public bool CloseExistingSession
        {
            get
            {
                return _closeExistingSession;
            }
        }

        #endregion
    }
}
