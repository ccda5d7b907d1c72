namespace beltatra.Common.Tools
{
    using System;
    using System.IO;
    using beltatra.Cfg.ConfigMappers;
    using beltatra.Cfg.Helpers;
    using beltatra.Stg;
    using cos.Ufebs;
    using obveza.Tools.Extensions;

    /// <summary>
    /// Switching of the operational day.
    /// </summary>
    public static class OpenDayUtils
    {
        /// <summary>
        /// Raised with the date (yyyy-MM-dd) of an ED574 sent by the regulation: the day it opens.
        /// </summary>
        public static event Action<string> ReceiveEd574ModeByReglament;

        /// <summary>
        /// Takes in an ED574: updates the SWIFT BIC directory (in a service-office work mode also the
        /// service office's, Spr\swiftso.nsi) and opens the day the message is dated.
        /// </summary>
        public static int ReceiveEd574(ED574 ed574)
        {
            var result = SwiftBic.Instance.processED574(ed574);
            if (beltatraCfg.IsServiceOfficeWorkMode())
                ServiceOfficeSwiftBic.Instance.processED574(ed574);
            ReceiveEd574ModeByReglament?.Invoke(ed574.EDDate);
            return result;
        }

        /// <summary>
        /// True when input documents of the day were rejected (state Error).
        /// </summary>
        public static bool CheckErrorsInDay(DateTime day)
        {
            var filter = new FilterAttributes();
            filter.Add(StorageAttribute.EDDate, AttributeType.String, new Filter(day.ToGostDateString()));
            filter.Add(StorageAttribute.State, AttributeType.State, new Filter(DocState.Error.ToString()));
            return BeltatraStg.Storages.Input.Find(filter).Length > 0;
        }

        /// <summary>
        /// Removes what cannot be sent from the output folder: empty files left by failed writes.
        /// </summary>
        public static void CheckOutputFolders()
        {
            if (!Directory.Exists(Directories.Exchange.Snd))
            {
                return;
            }

            foreach (var file in new DirectoryInfo(Directories.Exchange.Snd).GetFiles())
            {
                if (file.Length == 0)
                {
                    file.Delete();
                }
            }
        }
    }
}
