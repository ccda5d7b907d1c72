using obveza.Ufebs.Enums;

namespace beltatra.Stg.defs
{
    /// <summary>
    /// A stored part of a split document. The record's PartInfo attribute holds
    /// "number;quantity;part set id"; a record without it has an empty PartId.
    /// </summary>
    public class PartialEdDescriptor
    {
        public string PartId { get; } = string.Empty;
        public int Number { get; }
        public string Quantity { get; } = string.Empty;
        public DocTypes DocType { get; }
        public string EDNo { get; }

        public PartialEdDescriptor(IStorageForGui stg, string key)
        {
            stg.SelectAttributes(key, out StorageAttributes attributes);
            DocType = attributes.DocType;
            EDNo = attributes.EDNo;
            string[] partInfo = attributes[StorageAttribute.PartInfo].Split(';');
            if (partInfo.Length != 3) return;
            int.TryParse(partInfo[0], out int number);
            Number = number;
            Quantity = partInfo[1];
            PartId = partInfo[2];
        }
    }
}
