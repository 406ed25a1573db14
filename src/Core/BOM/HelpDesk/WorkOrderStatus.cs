namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order status.
    /// </summary>
    public class WorkOrderStatus
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name shown to users.
        /// </summary>
        public string LocalizedName { get; set; }

        /// <summary>
        /// Gets or sets whether a work order in this status is closed.
        /// </summary>
        public bool IsClosed { get; set; }
    }
}
