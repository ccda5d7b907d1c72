using System.IO;

using beltatra.Cfg.Helpers;

namespace beltatra.Cfg.Constants
{
    public static class CfgConstants
    {
        /// <summary>The AES key file that guards the configuration credentials (Cfg\Data\id).</summary>
        public static string IdFileFullPath => Path.Combine(Directories.Common.Cfg, "Data", "id");
    }
}
