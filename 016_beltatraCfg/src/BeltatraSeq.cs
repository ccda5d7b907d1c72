using System;
using System.IO;

using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;

using obveza.Tools;

namespace beltatra.Cfg
{
    /// <summary>
    /// Message number sequences, one file per author in Cfg\EdSequence. The current number is
    /// the next one to hand out; every sequence starts again at its EdNoRange minimum on a new
    /// operational day and after its maximum.
    /// </summary>
    public static class BeltatraSeq
    {
        private static readonly object sync = new object();
        private static string defaultAuthor;

        /// <summary>Sets the author (the operator's UIC) of the calls that name none.</summary>
        public static void Init(string uic)
        {
            defaultAuthor = uic;
            Directory.CreateDirectory(Folder);
        }

        public static long GetCurrentNo()
        {
            return GetCurrentNo(SequenceType.BELTATRA_ED);
        }

        public static long GetCurrentNo(SequenceType type)
        {
            return GetCurrentNo(type, defaultAuthor);
        }

        public static long GetCurrentNo(SequenceType type, string author)
        {
            lock (sync)
                return Read(author, type, out _);
        }

        /// <summary>Hands out the current number and moves the sequence on.</summary>
        public static long GetCurrentNoWithShift(SequenceType type, string author)
        {
            lock (sync)
            {
                long no = Read(author, type, out CfgData data);
                Write(data, author, type, no >= EdNoRange.GetMax(type) ? EdNoRange.GetMin(type) : no + 1);
                return no;
            }
        }

        public static long GetNextNo(SequenceType type, string author)
        {
            return GetCurrentNoWithShift(type, author);
        }

        public static void SetCurrentNo(long no)
        {
            SetCurrentNo(SequenceType.BELTATRA_ED, no);
        }

        public static void SetCurrentNo(SequenceType type, long no)
        {
            SetCurrentNo(type, defaultAuthor, no);
        }

        /// <summary>A number outside the sequence's range throws ObvezaException.</summary>
        public static void SetCurrentNo(SequenceType type, string author, long no)
        {
            if (no < EdNoRange.GetMin(type) || no > EdNoRange.GetMax(type))
                throw new ObvezaException($"Message number {no} is outside {EdNoRange.GetMin(type)}-{EdNoRange.GetMax(type)}");
            lock (sync)
            {
                Read(author, type, out CfgData data);
                Write(data, author, type, no);
            }
        }

        private static string Folder => Path.Combine(Directories.Common.Cfg, "EdSequence");

        private static string Day => string.IsNullOrEmpty(beltatraCfg.Processing.ProcessingDateAsString) ? DateTime.Today.ToString("dd.MM.yyyy") : beltatraCfg.Processing.ProcessingDateAsString;

        private static long Read(string author, SequenceType type, out CfgData data)
        {
            string file = Path.Combine(Folder, author + ".seq");
            data = File.Exists(file) ? CfgData.Load(file) : new CfgData();
            if (data.Get("Sequence", "Day") != Day)
                data = new CfgData();
            string no = data.Get("Sequence", EdNoRange.KeyName(type));
            return no == null ? EdNoRange.GetMin(type) : long.Parse(no);
        }

        private static void Write(CfgData data, string author, SequenceType type, long no)
        {
            data.Set("Sequence", "Day", Day);
            data.Set("Sequence", EdNoRange.KeyName(type), no.ToString());
            data.Save(Path.Combine(Folder, author + ".seq"));
        }
    }
}
