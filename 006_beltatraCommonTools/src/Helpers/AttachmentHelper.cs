namespace beltatra.Common.Tools.Helpers
{
    using System;
    using beltatra.Cfg.ConfigMappers;
    using beltatra.Cfg.SectionMappers;
    using cos.Ufebs;
    using obveza.Ufebs.Enums;

    /// <summary>
    /// Size and count limits of the documents' attachments, from beltatra.cfg: ED501 [Own], SWIFT MT
    /// [Swift], SWIFT MX [SwiftMx] (each while its SizeCheck/CountCheck is on), ISO 20022 [Ufebs] Ed506MaxSize.
    /// </summary>
    public static class AttachmentHelper
    {
        /// <summary>
        /// The decoded size of the ED501's document and attachment together, checked as an ED501.
        /// </summary>
        public static bool IsAttachmentsSizeCorrect(ED501 ed501, out long size)
        {
            size = DecodedLength(ed501.ProprietoryDocument) + DecodedLength(ed501.ProprietoryAttachment);
            return IsAttachmentsSizeCorrect(DocTypes.ED501, size);
        }

        public static bool IsAttachmentsSizeCorrect(DocTypes type, long size)
        {
            if (type == DocTypes.dtISOMessage)
            {
                return size <= beltatraCfg.Ufebs.Ed506MaxSize;
            }

            var limits = Limits(type);
            return !limits.SizeCheck || size <= limits.Size;
        }

        public static bool IsAttachmentCountCorrect(DocTypes type, int count)
        {
            var limits = (SwiftSection)Limits(type);
            return !limits.CountCheck || count <= limits.Count;
        }

        private static OwnSection Limits(DocTypes type)
        {
            switch (type)
            {
                case DocTypes.ED501: return beltatraCfg.Own;
                case DocTypes.ED503:
                case DocTypes.Swift: return beltatraCfg.Swift;
                case DocTypes.ED514:
                case DocTypes.dtSwiftMXORF: return beltatraCfg.SwiftMx;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private static long DecodedLength(string base64)
        {
            return string.IsNullOrEmpty(base64) ? 0 : Convert.FromBase64String(base64).Length;
        }
    }
}
