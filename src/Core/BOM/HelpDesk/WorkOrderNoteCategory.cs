namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The category of a work order note.
    /// </summary>
    public class WorkOrderNoteCategory
    {
        /// <summary>
        /// Gets or sets the description shown to users.
        /// </summary>
        public string LocalizedDescription { get; set; }
    }
}
