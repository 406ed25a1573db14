namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// One user-defined field; its value is null when unset.
    /// </summary>
    public class UserDefinedField
    {
        /// <summary>
        /// Gets or sets the value: a DateTime, double, int or string by the field's type.
        /// </summary>
        public object Value { get; set; }
    }
}
