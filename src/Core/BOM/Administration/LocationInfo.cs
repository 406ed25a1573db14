using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A reference to a location by name.
    /// </summary>
    public class LocationInfo : BaseInfo
    {
        /// <summary>
        /// Creates the reference from the location's name.
        /// </summary>
        public LocationInfo(string name)
            : base(name)
        {
        }
    }
}
