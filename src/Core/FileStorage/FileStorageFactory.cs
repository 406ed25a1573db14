using TrackIt.Core.Credential;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Creates FileStorage instances.
    /// </summary>
    public static class FileStorageFactory
    {
        /// <summary>
        /// Returns a file storage for the credentials; null credentials act as the supervisor.
        /// </summary>
        public static FileStorage GetInstance(SecurityCredentials credentials)
        {
            return new FileStorage();
        }
    }
}
