using System;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Checks on plain values.
    /// </summary>
    public static class ValueUtility
    {
        /// <summary>
        /// Returns whether the string is null or empty.
        /// </summary>
        public static bool IsEmptyOrNullString(string value)
        {
            return String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Returns whether the string holds at least one character.
        /// </summary>
        public static bool IsNotEmptyOrNullString(this string value)
        {
            return !IsEmptyOrNullString(value);
        }
    }
}
