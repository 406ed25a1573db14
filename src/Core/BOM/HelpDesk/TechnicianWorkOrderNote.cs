namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A technician's note.
    /// </summary>
    public class TechnicianWorkOrderNote : WorkOrderNote
    {
        /// <summary>
        /// Creates the note by the given principal.
        /// </summary>
        public TechnicianWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }
    }
}
