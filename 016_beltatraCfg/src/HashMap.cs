using System.IO;
using System.Linq;

using beltatra.Cfg.Helpers;

using obveza.Tools;

namespace beltatra.Cfg
{
    /// <summary>The installed-files map, Cfg\hashmap.cfg: one section per install folder ("Xsd\iso20022"), "file = hash" lines.</summary>
    public class HashMap
    {
        private CfgData data = new CfgData();

        public static HashMap LoadHashes()
        {
            var map = new HashMap();
            map.Load();
            return map;
        }

        public void Load()
        {
            data = CfgData.Load(Path.Combine(Directories.Common.Cfg, "hashmap.cfg"));
        }

        /// <summary>The files listed for the folder; empty when none.</summary>
        public string[] GetNames(string key)
        {
            return data.GetKeys(key).ToArray();
        }
    }
}
