using System.Globalization;

namespace obveza.Tools
{
    public static class LanguageTools
    {
        /// <summary>
        /// The interface culture of the operating system.
        /// </summary>
        public static CultureInfo GetSystemCulture()
        {
            return CultureInfo.InstalledUICulture;
        }
    }
}
