namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// The bytes of a stored file.
    /// </summary>
    public class FileContent
    {
        #region Fields

        private readonly byte[] _rawBytes;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the content from its bytes.
        /// </summary>
        public FileContent(byte[] rawBytes)
        {
            _rawBytes = rawBytes;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        public byte[] RawBytes
        {
            get
            {
                return _rawBytes;
            }
        }

        #endregion
    }
}
