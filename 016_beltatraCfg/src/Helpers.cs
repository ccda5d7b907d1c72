using System.IO;
using System.Linq;

using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.SectionMappers;

namespace beltatra.Cfg.Helpers
{
    /// <summary>
    /// Folders of the install tree. The root is the parent of the folder holding this assembly
    /// (the Bin folder) unless set.
    /// </summary>
    public static class Directories
    {
        private static string root;

        public static string Root
        {
            get { return root ?? (root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Directories).Assembly.Location))); }
            set { root = value; }
        }

        public static bool IsFileExists(string dir, string file)
        {
            return File.Exists(Path.Combine(dir, file));
        }

        public static class Common
        {
            public static string Bin => Path.Combine(Root, "Bin");
            public static string Cfg => Path.Combine(Root, "Cfg");
            public static string Log => Path.Combine(Root, "Log");
            public static string Stg => Path.Combine(Root, "Stg");
            public static string Xsd => Path.Combine(Root, "Xsd");
            public static string Spr => Path.Combine(Root, "Spr");
            public static string Hlp => Path.Combine(Root, "Hlp");
            /// <summary>Scratch folder, created when first asked for.</summary>
            public static string Tmp => Directory.CreateDirectory(Path.Combine(Root, "Tmp")).FullName;
        }

        public static class Exchange
        {
            /// <summary>Messages waiting to be sent by the exchange gate.</summary>
            public static string Snd => Path.Combine(Root, "Exg", "snd");
        }
    }

    /// <summary>The allowed message numbers of a sequence, from the [EdNoRange] section of beltatra.cfg ("min-max").</summary>
    public static class EdNoRange
    {
        public static long GetMin(SequenceType type)
        {
            return Get(type)[0];
        }

        public static long GetMax(SequenceType type)
        {
            return Get(type)[1];
        }

        private static long[] Get(SequenceType type)
        {
            string range = (string)typeof(EdNoRangeSection).GetProperty(KeyName(type)).GetValue(beltatraCfg.EdNoRange);
            return range.Split('-').Select(long.Parse).ToArray();
        }

        internal static string KeyName(SequenceType type)
        {
            return type == SequenceType.InOutEd ? nameof(SequenceType.BELTATRA_ED) : type.ToString();
        }
    }
}
