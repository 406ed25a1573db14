namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// A file attached to a business object.
    /// </summary>
    public class BaseAttachment
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        public int Size { get; set; }
    }
}
