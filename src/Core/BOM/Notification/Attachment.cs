namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// A file attached to a message.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the bytes; null when only the name is known.
        /// </summary>
        public byte[] FileData { get; set; }
    }
}
