namespace TrackIt.Core.Security
{
    /// <summary>
    /// How a login is authenticated.
    /// </summary>
    public enum AuthenticationType
    {
        Untrusted,
        Trusted,
        VerifyPassword
    }
}
