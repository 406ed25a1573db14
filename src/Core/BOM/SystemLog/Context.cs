namespace TrackIt.Core.BOM.SystemLog
{
    /// <summary>
    /// The parts of the help desk that write system log entries.
    /// </summary>
    public enum Context
    {
        Email
    }
}
