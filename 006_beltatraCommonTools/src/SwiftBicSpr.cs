/*
 * Keeps the SWIFT/BIC reference in a text file, swift.nsi under the common Spr directory, whose
 * first line is a header and each further line one item. Init fixes the file name and loads it,
 * and checkActual reloads it when the file's write time changes. processED574 either replaces the
 * items or adds to them, then writes the file back in the layout that load reads. Every item goes
 * into both the SWIFT index and the UIS list, and load and processED574 run under SwiftBicLock.
 */
namespace beltatra.Common.Tools
{
    using System;
    using System.IO;
    using Cfg.Helpers;
    using cos.Ufebs;
    using obveza.Logs;
    using obveza.Ufebs;
    using Properties;
    using beltatra.Stg.ProcessingHost;

    public class SwiftBic : ASwiftBic
    {
        public static SwiftBic Instance { get; } = new SwiftBic();

        private string Filename;

        private DateTime FileDateTime;
        /// <summary>
        /// Aliases for the inherited collections, so loading and processing here fill the same
        /// objects the base class exposes.
        /// </summary>
        private ItemList574BySwift itemList574bs => SwiftBicIndex;

        private ItemList574ByUis itemList574bu => Items;
        private Header574 header574;

        public bool IsInit { get; private set; }

        /// <summary>
        /// Counts the SWIFT index, which need not equal the UIS count, because UIS entries with the
        /// same key merge.
        /// </summary>
        public int itemCount
        {
            get { return itemList574bs.Count; }
        }

        public ItemList574BySwift itemsSWIFT
        {
            get { return itemList574bs; }
        }

        public ItemList574ByUis itemsUIS
        {
            get { return itemList574bu; }
        }

        public override Header574 headerInfo
        {
            get { return header574; }
        }

        private void add(string pItemInfoStr)
        {
            var itemInfo574 = new ItemInfo574();
            itemInfo574.set(pItemInfoStr);

            itemList574bs.add(itemInfo574);
            itemList574bu.add(itemInfo574);
        }

        /// <summary>
        /// Returns 1 per record so that processFull and processAppndx can sum the records handled;
        /// overrides can change that count.
        /// </summary>
        protected virtual int add(CosCustomerInfo cci)
        {
            var itemInfo574 = new ItemInfo574();
            itemInfo574.set(cci);

            addItemInfo(itemInfo574);

            return 1;
        }

        protected void addItemInfo(ItemInfo574 item_info)
        {
            itemList574bs.add(item_info);
            itemList574bu.add(item_info);
        }

        protected override bool load()
        {
            var result = false;
            lock (SwiftBicLock)
            {
                try
                {
                    // Cleared before reading, so a missing file leaves both collections empty and
                    // the result false.
                    itemList574bs.Clear();
                    itemList574bu.Clear();

                    if (File.Exists(Filename))
                    {
                        using (var reader = new StreamReader(Filename))
                        {
                            var line = reader.ReadLine();
                            // An empty or absent first line leaves the previous header in place;
                            // each remaining line, even a blank one, is passed to add.
                            if (!String.IsNullOrEmpty(line))
                            {
                                header574 = new Header574(line);
                            }

                            while ((line = reader.ReadLine()) != null)
                            {
                                add(line);
                            }
                        }

                        // Recorded only after a successful read; checkActual compares the file
                        // against it.
                        FileDateTime = File.GetLastWriteTime(Filename);

                        ObvezaLog.Print(LogMsgTypes.Common, Resource.beltatraCommLogControlCaption,
                            Resource.beltatraCommLogSWIFTMembersLoading);

                        result = (itemCountSWIFT > 0) || (itemCountUIS > 0);
                        if (result == false)
                        {
                            ObvezaLog.Print(LogMsgTypes.Warning, Resource.beltatraCommLogControlCaption,
                                Resource.beltatraCommLogSWIFTNothingToCheck);
                        }
                    }
                    else
                    {
                        ObvezaLog.PrintFileName(LogMsgTypes.Warning, Resource.beltatraCommLogControlCaption, Filename,
                            Resource.beltatraCommLogSWIFTFileNotFound, Filename);
                    }
                }
                catch (Exception ex)
                {
                    ObvezaLog.Print(LogMsgTypes.Error, Resource.beltatraCommSWIFTLoadingException, ex.Message);
                }
            }

            return result;
        }

        private void save(string fileName)
        {
            // Nothing is written when the UIS list is empty, so a full dictionary with no records
            // leaves the old file as it was.
            if ((itemList574bu.Count == 0) || String.IsNullOrEmpty(fileName))
            {
                return;
            }

            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine(header574.ToString());
                // One line per UIS key, so merged entries are written once.
                foreach (var item in itemList574bu)
                {
                    writer.WriteLine(item.Value.get());
                }
            }
        }

        protected virtual string makeFilename()
        {
            return Path.Combine(Directories.Common.Spr, "swift.nsi");
        }

        public override bool Init()
        {
            Filename = makeFilename();
            IsInit = load();
            return IsInit;
        }

        public override bool checkActual()
        {
            // Only an initialised instance reloads; once IsInit is false, this returns false
            // without looking at the file again.
            if (IsInit && (FileDateTime != File.GetLastWriteTime(Filename)))
            {
                IsInit = load();
            }
            return IsInit;
        }

        public override int processED574(ED574 ed574)
        {
            lock (SwiftBicLock)
            {
                var edRefId = new EDRefID
                {
                    EDAuthor = ed574.EDAuthor,
                    EDDate = ed574.EDDate,
                    EDNo = ed574.EDNo
                };
                ObvezaLog.PrintArgs(LogMsgTypes.Detailed, Resource.beltatraCommLogControlCaption,
                    Resource.beltatraCommLogSWIFTLoadingDetails, ed574.EDAuthor, ed574.EDDate, ed574.EDNo, ed574.DictionMode);
                header574 = new Header574(edRefId);
                var result = processRecords(ed574);
                ObvezaLog.PrintArgs(LogMsgTypes.Common, Resource.beltatraCommLogControlCaption,
                    Resource.beltatraCommLogSWIFTLoadedAmount, result);
                // Saving changes the file's write time without updating FileDateTime, so the next
                // checkActual reloads the data from the file just written.
                save(Filename);

                return result;
            }
        }

        protected virtual int processRecords(ED574 ed574)
        {
            // DictionMode "1" is a full dictionary; any other value, null included, is handled as
            // an appendix.
            return ed574.DictionMode == "1" ? processFull(ed574) : processAppndx(ed574);
        }

        protected int processFull(ED574 ed574)
        {
            // Full mode replaces everything: three records where two share a UIS give a result of
            // 3 and two UIS entries.
            itemList574bu.Clear();
            itemList574bs.Clear();
            var result = 0;

            foreach (var cci in ed574.CosCustomerInfo)
            {
                result += add(cci);
            }

            return result;
        }

        /// <summary>
        /// Appendix mode adds to the current items; a UIS that is already present is merged, not
        /// replaced.
        /// </summary>
        protected int processAppndx(ED574 ed574)
        {
            var result = 0;

            foreach (var cci in ed574.CosCustomerInfo)
            {
                result += add(cci);
            }

            return result;
        }
    }
}
