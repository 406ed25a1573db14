using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A reference to a department by name.
    /// </summary>
    public class DepartmentInfo : BaseInfo
    {
        /// <summary>
        /// Creates the reference from the department's name.
        /// </summary>
        public DepartmentInfo(string name)
            : base(name)
        {
        }
    }
}
