using System;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// One approver's decision on a request for change.
    /// </summary>
    public class Decision
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the request for change.
        /// </summary>
        public int RequestForChangeId { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public DecisionState State { get; set; }

        /// <summary>
        /// Gets or sets the id of the user who decided.
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// Gets or sets the full name of who decided.
        /// </summary>
        public string DecidedBy { get; set; }

        /// <summary>
        /// Gets or sets when the decision was made.
        /// </summary>
        public DateTime? DecisionDate { get; set; }

        /// <summary>
        /// Gets or sets the note; null when none was given.
        /// </summary>
        public string Note { get; set; }
    }
}
