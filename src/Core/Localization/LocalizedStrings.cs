using System.Globalization;
using System.Resources;

namespace TrackIt.Core.Localization
{
    /// <summary>
    /// The English strings of LocalizedStrings.resx, read in a given culture.
    /// </summary>
    public static class LocalizedStrings
    {
        #region Fields

        private static readonly ResourceManager ResourceManager = new ResourceManager(typeof(LocalizedStrings));

        #endregion

        #region Methods

        /// <summary>
        /// Returns the named string in the culture.
        /// </summary>
        public static string GetString(string name, string cultureName)
        {
            return ResourceManager.GetString(name, CultureInfo.GetCultureInfo(cultureName));
        }

        #endregion
    }
}
