using System.Drawing;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    /// <summary>
    /// Branding shared by the dialogs: window icon, logo caption and product name.
    /// </summary>
    public static class beltatraRes
    {
        public static Icon TitleIcon => Resources.TitleIcon;

        public static string Title => Resources.splashSoftwareName;

        public static string Product => Resources.aboutSoftwareNameOBVEZA;
    }
}
