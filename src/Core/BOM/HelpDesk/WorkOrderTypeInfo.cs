using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A reference to a work order type, subtype or category by name.
    /// </summary>
    public class WorkOrderTypeInfo : BaseInfo
    {
        /// <summary>
        /// Creates the reference from the name.
        /// </summary>
        public WorkOrderTypeInfo(string name)
            : base(name)
        {
        }
    }
}
