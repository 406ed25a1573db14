using TrackIt.Core.Credential;

namespace TrackIt.Core.ClientSession
{
    /// <summary>
    /// An opened client session.
    /// </summary>
    public interface IClientSession
    {
        /// <summary>
        /// Gets the culture name of the session's principal.
        /// </summary>
        string UserCultureName { get; }

        /// <summary>
        /// Gets the configured default culture name.
        /// </summary>
        string DefaultCultureName { get; }

        /// <summary>
        /// Gets the session's credentials.
        /// </summary>
        SecurityCredentials ClientCredentials { get; }

        /// <summary>
        /// Gets the login name of the session's principal.
        /// </summary>
        string PrincipalName { get; }
    }
}
