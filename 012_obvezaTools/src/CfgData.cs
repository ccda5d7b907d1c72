/*
 * Load parses the file line by line into nested dictionaries that ignore case, keeping key lines
 * read before any header under section "". Set creates a section on first use, and Save writes
 * every section back as header, "key = value" lines and a blank line, so comments and blank lines
 * of the loaded file are not kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace obveza.Tools
{
    /// <summary>
    /// Configuration file text: "[Section]" opens a section, "key = value" lines follow, lines
    /// starting with ';' or '#' are comments. Section and key names ignore case.
    /// </summary>
    public class CfgData
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public string FileName { get; private set; }

        public IEnumerable<string> Sections => sections.Keys;

        public static CfgData Load(string fileName)
        {
            var data = new CfgData { FileName = fileName };
            // Keys that appear before any header go into the section named "".
            string section = "";
            string[] lines = File.ReadAllLines(fileName, Encoding.UTF8);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                int eq = line.IndexOf('=');
                // The header test comes first, so "[a=b]" opens section "a=b"; in "x = y = z" the
                // key is "x" and the value "y = z".
                if (line[0] == '[' && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0)
                    data.Set(section, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                else
                    throw new ObvezaException($"{fileName}({i + 1}): \"{line}\" is neither [section] nor key = value");
            }
            return data;
        }

        /// <summary>The value, or null when the section has no such key.</summary>
        public string Get(string section, string key)
        {
            return sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out string value) ? value : null;
        }

        public void Set(string section, string key, string value)
        {
            if (!sections.TryGetValue(section, out var keys))
                sections[section] = keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A key repeated in the file keeps the last value read.
            keys[key] = value;
        }

        public IEnumerable<string> GetKeys(string section)
        {
            return sections.TryGetValue(section, out var keys) ? keys.Keys : Enumerable.Empty<string>();
        }

        public void Save(string fileName)
        {
            var text = new StringBuilder();
            foreach (var section in sections)
            {
                text.Append('[').Append(section.Key).AppendLine("]");
                foreach (var key in section.Value)
                    text.Append(key.Key).Append(" = ").AppendLine(key.Value);
                text.AppendLine();
            }
            // GetFullPath turns a bare name such as "app.cfg" into a path with a folder, since
            // GetDirectoryName would otherwise give "", which CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            // UTF-8 without a byte order mark.
            File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(false));
            FileName = fileName;
        }
    }
}
