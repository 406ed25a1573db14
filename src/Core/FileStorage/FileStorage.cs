using System;
using System.Collections.Generic;
using System.IO;

using TrackIt.Core.Configuration;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Keeps files under FileStorageDirectory/repository/path.
    /// </summary>
    public class FileStorage : IDisposable
    {
        #region Fields

        private const string FileStorageDirectorySettingKey = "FileStorageDirectory";

        #endregion

        #region Methods

        /// <summary>
        /// Writes the content to the path, replacing any file there.
        /// </summary>
        public void Write(string repository, string path, FileContent content)
        {
            string fullPath = GetFullPath(repository, path);

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, content.RawBytes);
        }

        /// <summary>
        /// Reads the file at the path; an absent file is an ObjectNotFoundException.
        /// </summary>
        public FileContent Read(string repository, string path)
        {
            string fullPath = GetFullPath(repository, path);

            if (!File.Exists(fullPath))
            {
                throw new ObjectNotFoundException("file", path);
            }

            return new FileContent(File.ReadAllBytes(fullPath));
        }

        /// <summary>
        /// Deletes each file or folder, with what it holds, that exists at the paths.
        /// </summary>
        public void Delete(string repository, ICollection<string> paths)
        {
            foreach (string path in paths)
            {
                string fullPath = GetFullPath(repository, path);

                if (Directory.Exists(fullPath))
                {
                    Directory.Delete(fullPath, true);
                }
                else if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
            }
        }

        /// <summary>
        /// Releases nothing: files are opened and closed by each call.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the full path of a file of the repository; a path that leads out of the
        /// repository folder is refused.
        /// </summary>
        private static string GetFullPath(string repository, string path)
        {
            string repositoryFolder = Path.GetFullPath(Path.Combine(RampComponentConfiguration.GetSetting(FileStorageDirectorySettingKey), repository)) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(repositoryFolder, path));

            if (!fullPath.StartsWith(repositoryFolder, StringComparison.Ordinal))
            {
                throw new ArgumentException("The path leads out of the repository.", nameof(path));
            }

            return fullPath;
        }

        #endregion
    }
}
