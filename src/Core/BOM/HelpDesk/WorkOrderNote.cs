using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A note on a work order.
    /// </summary>
    public abstract class WorkOrderNote
    {
        #region Constructors

        /// <summary>
        /// Creates a note by the given principal, created and last changed now.
        /// </summary>
        protected WorkOrderNote(string createdBy)
        {
            CreatedBy = createdBy;
            LastModifiedBy = createdBy;
            CreatedDate = DateTime.Now;
            LastModifiedDate = CreatedDate;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the id; 0 until saved.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets whether only technicians see the note.
        /// </summary>
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Gets or sets the category, if any.
        /// </summary>
        public WorkOrderNoteCategory Category { get; set; }

        /// <summary>
        /// Gets or sets who wrote the note.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets when the note was written.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets who last changed the note.
        /// </summary>
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets when the note was last changed.
        /// </summary>
        public DateTime LastModifiedDate { get; set; }

        #endregion
    }
}
