namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// The kinds of database command, as chosen for auto-logging.
    /// </summary>
    public enum DBCommandType
    {
        Read,
        Write
    }
}
