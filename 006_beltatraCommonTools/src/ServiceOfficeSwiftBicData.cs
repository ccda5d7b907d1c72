/*
 * Keeps the service office's participants in memory and in Spr\swiftso.nsi, whose first line is
 * the header and each later line one participant. load reads the file, and isActual compares the
 * file's write time with the one remembered at the last load or write, so a caller can tell when
 * the file changed since. processEd574 applies an ED574 and rewrites the whole file.
 */
namespace beltatra.Stg.ProcessingHost
{
    using System;
    using System.IO;
    using System.Linq;
    using beltatra.Cfg.Helpers;
    using beltatra.Common.Tools;
    using cos.Ufebs;

    /// <summary>
    /// The service office's directory, kept in Spr\swiftso.nsi in the layout of swift.nsi.
    /// </summary>
    public class ServiceOfficeSwiftBicData
    {
        private readonly ItemList574ByUis items = new ItemList574ByUis();
        private DateTime fileTime;

        private static string FileName => Path.Combine(Directories.Common.Spr, "swiftso.nsi");

        public Header574 Header { get; private set; }

        public void load()
        {
            items.Clear();
            // Taken before the read. For a missing file this is the fixed time GetLastWriteTime
            // gives for absent files, so isActual stays true while the file is still missing.
            fileTime = File.GetLastWriteTime(FileName);
            var lines = File.Exists(FileName) ? File.ReadAllLines(FileName) : new string[0];
            Header = lines.Length > 0 ? new Header574(lines[0]) : null;
            foreach (var line in lines.Skip(1))
            {
                var item = new ItemInfo574();
                item.set(line);
                items.add(item);
            }
        }

        public bool isActual()
        {
            return fileTime == File.GetLastWriteTime(FileName);
        }

        public void fillCommonCollection(ItemList574ByUis collection)
        {
            foreach (var item in items.Values)
            {
                collection.add(item);
            }
        }

        /// <summary>
        /// DictionMode "1" replaces the directory, any other mode adds to it; the file is rewritten.
        /// </summary>
        public int processEd574(ED574 ed574)
        {
            if (ed574.DictionMode == "1")
            {
                items.Clear();
            }

            foreach (var cci in ed574.CosCustomerInfo)
            {
                var item = new ItemInfo574();
                item.set(cci);
                items.add(item);
            }

            Header = new Header574(ed574);
            File.WriteAllLines(FileName, new[] { Header.ToString() }.Concat(items.Values.Select(i => i.get())));
            // Remembered after the write, so the file just written counts as actual.
            fileTime = File.GetLastWriteTime(FileName);
            return ed574.CosCustomerInfo.Count;
        }
    }
}
