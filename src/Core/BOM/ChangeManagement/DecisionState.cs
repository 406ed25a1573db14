namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// The states of a decision on a request for change, and of the request itself.
    /// </summary>
    public enum DecisionState
    {
        Pending,
        Approved,
        Rejected,
        InformationRequested
    }
}
