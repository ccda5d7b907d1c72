/*
 * Serves the SWIFT/BIC reference from data held by ServiceOfficeSwiftBicData rather than from a
 * file. Loading and ED574 processing both change that data under SwiftBicLock and then rebuild the
 * inherited UIS and SWIFT collections from it, so readers see one consistent state. checkActual
 * reloads only when the data reports itself out of date.
 */
namespace beltatra.Common.Tools
{
    using System;
    using Cfg.Helpers;
    using cos.Ufebs;
    using obveza.Logs;
    using beltatra.Stg.ProcessingHost;

    public class ServiceOfficeSwiftBic : ASwiftBic
    {
        public static ServiceOfficeSwiftBic Instance { get; } = new ServiceOfficeSwiftBic();

        private readonly ServiceOfficeSwiftBicData Data = new ServiceOfficeSwiftBicData();

        public override Header574 headerInfo
        {
            get { return Data.Header; }
        }

        protected override bool load()
        {
            var result = false;
            lock (SwiftBicLock)
            {
                try
                {
                    // загрузка из persister
                    Data.load();

                    // формирование типизированной коллекции
                    remakeCollection();

                    ObvezaLog.Print(LogMsgTypes.Common, Properties.Resource.beltatraCommLogControlCaption,
                        Properties.Resource.beltatraCommLogSWIFTMembersLoading);

                    // True when either collection has entries; the loading message above is logged
                    // even when this turns out false.
                    result = (itemCountSWIFT > 0) || (itemCountUIS > 0);
                    if (result == false)
                    {
                        ObvezaLog.Print(LogMsgTypes.Warning, Properties.Resource.beltatraCommLogControlCaption,
                            Properties.Resource.beltatraCommLogSWIFTNothingToCheck);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so load returns false.
                    ObvezaLog.Print(LogMsgTypes.Error, Properties.Resource.beltatraCommSWIFTLoadingException, ex.Message);
                }
            }

            return result;
        }

        private void remakeCollection()
        {
            // Both are cleared first so that entries dropped from the data do not survive; both
            // callers hold SwiftBicLock.
            Items.Clear();
            SwiftBicIndex.Clear();
            Data.fillCommonCollection(Items);
            foreach (var item in Items.Values)
            {
                SwiftBicIndex.add(item);
            }
        }

        public override bool checkActual()
        {
            return Data.isActual() || load();
        }

        public override int processED574(ED574 ed574)
        {
            lock (SwiftBicLock)
            {
                var result = Data.processEd574(ed574);
                // The returned count comes from the data layer; the rebuild only makes the
                // collections match it.
                remakeCollection();

                return result;
            }
        }
    }
}
