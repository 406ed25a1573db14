using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using TrackIt.Core.BOM;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Where files are kept within a repository: one folder per owning object id.
    /// </summary>
    public static class FileStoragePath
    {
        /// <summary>
        /// The repository of work order files.
        /// </summary>
        public const string IncidentRepository = "IncidentRepository";

        /// <summary>
        /// The repository of solution files.
        /// </summary>
        public const string SolutionRepository = "SolutionRepository";

        /// <summary>
        /// Returns the folder of each id.
        /// </summary>
        public static ICollection<string> GetFileStoragePaths(IdCollection ids)
        {
            return ids.Select(id => id.ToString(CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>
        /// Returns the path of one file of the object with the given id.
        /// </summary>
        public static string GetFileStoragePath(int id, string fileName)
        {
            return Path.Combine(id.ToString(CultureInfo.InvariantCulture), fileName);
        }
    }
}
