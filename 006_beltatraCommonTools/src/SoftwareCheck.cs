namespace beltatra.Common.Tools
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using beltatra.Cfg.Helpers;
    using obveza.Tools;

    /// <summary>
    /// Integrity of the installed files against the installed-files map, Cfg\hashmap.cfg (one
    /// section per install folder, "file = SHA-256 in lower-case hex" lines).
    /// </summary>
    public static class SoftwareCheck
    {
        /// <summary>
        /// A listed file that is missing or whose hash differs stops the start. At installation the
        /// hashes of the listed files are recorded in the map instead of compared.
        /// </summary>
        public static void Check(bool install)
        {
            var map = CfgData.Load(Path.Combine(Directories.Common.Cfg, "hashmap.cfg"));
            var damaged = new List<string>();
            foreach (var folder in map.Sections.ToList())
            {
                foreach (var name in map.GetKeys(folder).ToList())
                {
                    var file = Path.Combine(Directories.Root, folder.Replace('\\', Path.DirectorySeparatorChar), name);
                    var hash = File.Exists(file) ? Hash(file) : null;
                    if (install && hash != null)
                    {
                        map.Set(folder, name, hash);
                    }
                    else if (hash == null || hash != map.Get(folder, name))
                    {
                        damaged.Add(Path.Combine(folder, name));
                    }
                }
            }

            if (install)
            {
                map.Save(map.FileName);
            }

            if (damaged.Count > 0)
            {
                throw new ObvezaApplicationException(string.Join(", ", damaged));
            }
        }

        private static string Hash(string file)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
