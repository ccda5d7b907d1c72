namespace beltatra.Stg
{
    /// <summary>
    /// Lookup indexes of a storage's records. Each is numbered by the attribute it keys on;
    /// ByEdRefId keys on the document reference, that is author, date and number together.
    /// </summary>
    public enum StorageIndex
    {
        ByEdRefId = (int)StorageAttribute.EDRefId,
        ByMessageId = (int)StorageAttribute.MessageId,
        ByAppMessageId = (int)StorageAttribute.AppMessageId
    }
}
