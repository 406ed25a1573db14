namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note that tells how the work order was resolved.
    /// </summary>
    public class ResolutionWorkOrderNote : WorkOrderNote
    {
        /// <summary>
        /// Creates the note by the given principal.
        /// </summary>
        public ResolutionWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }
    }
}
