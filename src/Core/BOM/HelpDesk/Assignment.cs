namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A work order assigned as part of an incident.
    /// </summary>
    public class Assignment : WorkOrder
    {
        /// <summary>
        /// Gets or sets the id of the parent incident, if any.
        /// </summary>
        public int? ParentIncidentId { get; set; }
    }
}
