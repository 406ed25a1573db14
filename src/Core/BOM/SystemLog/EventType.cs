namespace TrackIt.Core.BOM.SystemLog
{
    /// <summary>
    /// The kinds of system log entry.
    /// </summary>
    public enum EventType
    {
        StatusNotification,
        InformationalError,
        Error
    }
}
