namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note that describes the issue.
    /// </summary>
    public class IssueDescriptionWorkOrderNote : WorkOrderNote
    {
        /// <summary>
        /// Creates the note by the given principal.
        /// </summary>
        public IssueDescriptionWorkOrderNote(string createdBy)
            : base(createdBy)
        {
        }
    }
}
