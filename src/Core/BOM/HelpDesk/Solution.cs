using System.Collections.Generic;

using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A solution of the knowledge base.
    /// </summary>
    public class Solution
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        public List<BaseAttachment> Attachments { get; } = new List<BaseAttachment>();
    }
}
