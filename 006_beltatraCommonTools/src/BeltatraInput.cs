namespace beltatra.Common.Tools
{
    using System;
    using System.Linq;
    using beltatra.Cfg;
    using beltatra.Cfg.ConfigMappers;
    using beltatra.Cfg.EnumTypes;
    using obveza.Tools.Extensions;
    using obveza.Ufebs;
    using obveza.Ufebs.Enums;

    /// <summary>
    /// Registration data of new messages and the message types the operator's requests name.
    /// </summary>
    public static class BeltatraInput
    {
        /// <summary>
        /// A message type in a picker: docType is shown, typeNo (four digits, "0501") is stored.
        /// </summary>
        public class EdTypeItem
        {
            public EdTypeItem(DocTypes type)
            {
                docType = BaseDocType.GetDocumentName(type) + " - " + BaseDocType.GetDocumentDescription(type);
                typeNo = ((int)type).ToString("0000");
            }

            public string docType { get; }
            public string typeNo { get; }
        }

        /// <summary>Types the workstation receives.</summary>
        public static readonly EdTypeItem[] liInEDcos = Items(201, 501, 503, 504, 505, 506, 507, 508, 509, 510, 511, 513, 514, 515, 541, 574, 598, 599, 819);

        /// <summary>Types the workstation sends.</summary>
        public static readonly EdTypeItem[] liOutEDcos = Items(501, 503, 504, 506, 509, 512, 513, 514, 540, 542, 573, 599);

        private static EdTypeItem[] Items(params int[] types)
        {
            return types.Select(t => new EdTypeItem((DocTypes)t)).ToArray();
        }

        /// <summary>Numbers a new message of the operator's UIC.</summary>
        public static void EDRefID(obveza.Ufebs.EDRefID ed)
        {
            EDRefID(ed, beltatraCfg.ClientInfo.Uic);
        }

        /// <summary>
        /// Gives the message the author's next number of the day and the operational day (today
        /// while none is set); an author that is no UIC throws.
        /// </summary>
        public static void EDRefID(obveza.Ufebs.EDRefID ed, string authorUis)
        {
            if (authorUis == null || !SoapAddress.IsCorrectlyFormattedUIC(authorUis))
            {
                throw new ArgumentException(string.Format(Properties.Resource.beltatraCommonWrongUICFormat, SoapAddress.UIC_LENGTH));
            }

            ed.EDNo = BeltatraSeq.GetCurrentNoWithShift(SequenceType.BELTATRA_ED, authorUis).ToString();
            var day = beltatraCfg.Processing.ProcessingDate;
            ed.EDDate = (day == DateTime.MinValue ? DateTime.Today : day).ToGostDateString();
            ed.EDAuthor = authorUis;
        }
    }
}
