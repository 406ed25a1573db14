/*
 * Exposes a client session to COM callers through IClientSessionWrapper. Culture names and the
 * credentials token are read from the wrapped session, and the connection string comes from
 * data-access configuration. The session is set only by the constructor and is never replaced.
 */
using System;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Core.BOM;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Localization;
using TrackIt.Core.SystemLog;
using TrackIt.Utility.Common;
using TrackIt.Core.ClientSession;
using System.Runtime.InteropServices;

namespace TrackIt.Business.COMInterop
{
    /// <summary>
    /// With ClassInterfaceType.None, COM callers reach members only through IClientSessionWrapper.
    /// </summary>
    [Guid("86E46296-9FA0-417C-B4AF-2375D467C08B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ClientSessionWrapper : IClientSessionWrapper
    {
        #region | Fields |

        private IClientSession _clientSession;

        #endregion

        #region | Properties |

        /// <summary>
        /// Reads the session without a null check, so it requires a session passed to the
        /// constructor.
        /// </summary>
        public string UserCultureName
        {
            get
            {
                return _clientSession.UserCultureName;
            }
        }

        public string DefaultCultureName
        {
            get
            {
                return _clientSession.DefaultCultureName;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when there is no session or it has no credentials.
        /// </summary>
        public string SecurityCredentialsToken
        {
            get
            {
                string token = null;

                if (_clientSession != null && _clientSession.ClientCredentials != null)
                {
                    token = _clientSession.ClientCredentials.Token;
                }

                return token;
            }
        }

        /// <summary>
        /// Does not use the session, so it works after parameterless construction too.
        /// </summary>
        public string DefaultConnectionString
        {
            get
            {
                return DataAccess.ConfigurationManager.
                           ConnectionInformationConfiguration.
                           Default.ConnectionString;
            }
        }

        #endregion

        #region | Constructors |

        /// <summary>
        /// Leaves the session null; COM activation creates instances through a public parameterless
        /// constructor.
        /// </summary>
        public ClientSessionWrapper()
            : base()
        {
        }

        public ClientSessionWrapper(IClientSession clientSession)
            : base()
        {
            _clientSession = clientSession;
        }

        #endregion
    }
}
