using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// One charge of an invoice.
    /// </summary>
    public class InvoiceLineItem
    {
        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        public DepartmentInfo Department { get; set; }

        /// <summary>
        /// Gets or sets the department number.
        /// </summary>
        public DepartmentNumberInfo DepartmentNumber { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public LocationInfo Location { get; set; }
    }
}
