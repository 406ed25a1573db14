namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note that records an e-mail message about the work order.
    /// </summary>
    public class EmailMessageWorkOrderNote : WorkOrderNote
    {
        /// <summary>
        /// Creates the note by the given principal in the given state.
        /// </summary>
        public EmailMessageWorkOrderNote(string createdBy, MessageNoteState state)
            : base(createdBy)
        {
            State = state;
        }

        /// <summary>
        /// Gets or sets what is done with the message.
        /// </summary>
        public MessageNoteState State { get; set; }
    }
}
