namespace TrackIt.Core.SessionManagement
{
    /// <summary>
    /// The kinds of account a session can be opened for.
    /// </summary>
    public enum LoginType
    {
        WindowsAccount,
        Technician,
        IntegrationAccount,
        ImpersonateIntegrationAccount
    }
}
