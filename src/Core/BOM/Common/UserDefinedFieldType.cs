namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// The types of user-defined field.
    /// </summary>
    public enum UserDefinedFieldType
    {
        DateTime,
        Double,
        Integer,
        Lookup,
        String
    }
}
