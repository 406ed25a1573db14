using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A reference to a technician by name.
    /// </summary>
    public class TechnicianInfo : BaseInfo
    {
        /// <summary>
        /// Creates the reference from the technician's name.
        /// </summary>
        public TechnicianInfo(string name)
            : base(name)
        {
        }
    }
}
