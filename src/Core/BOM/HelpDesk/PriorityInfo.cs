using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A reference to a priority by name.
    /// </summary>
    public class PriorityInfo : BaseInfo
    {
        /// <summary>
        /// Creates the reference from the name.
        /// </summary>
        public PriorityInfo(string name)
            : base(name)
        {
        }
    }
}
