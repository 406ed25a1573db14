using System.Collections.Generic;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// A list of object ids.
    /// </summary>
    public class IdCollection : List<int>
    {
    }
}
