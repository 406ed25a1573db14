namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order raised by a requestor.
    /// </summary>
    public class Incident : WorkOrder
    {
    }
}
