using System;

using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The record of a file attached to a work order; the bytes are in file storage.
    /// </summary>
    public class WorkOrderAttachment : BaseAttachment
    {
        /// <summary>
        /// Gets or sets the id; 0 until saved.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets who attached the file.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets when the file was attached.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets who last changed the record.
        /// </summary>
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets when the record was last changed.
        /// </summary>
        public DateTime LastModifiedDate { get; set; }
    }
}
