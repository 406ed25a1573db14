namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A user of the help desk, a requestor.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        public string EmailAddress { get; set; }
    }
}
