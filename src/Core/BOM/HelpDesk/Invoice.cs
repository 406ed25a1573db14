using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Who a work order is charged to.
    /// </summary>
    public class Invoice
    {
        /// <summary>
        /// Gets the line items.
        /// </summary>
        public List<InvoiceLineItem> LineItems { get; } = new List<InvoiceLineItem>();
    }
}
