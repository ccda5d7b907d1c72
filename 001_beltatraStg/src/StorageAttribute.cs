/*
 * Names the attribute keys of a storage record. Values are implicit and counted from RecId = 0, so
 * inserting a member shifts every later value; the group and user members reuse values through
 * aliases.
 */
namespace beltatra.Stg
{
    public enum StorageAttribute
    {
        /// <summary>
        /// Ид записи. Пользователь задавать его не должен, он генерируется внутри системы
        /// </summary>
        RecId,

        Timestamp,
        EDNo,
        EDDate,
        EDAuthor,
        EDType,
        State,
        FileName,
        UserName,
        MessageId,
        AppMessageId,
        RefMessageId,
        SendTime,
        ReceiveTime,
        AcceptTime,
        Reason,
        KA,
        Control,
        InitialEd,
        EDRefId,
        Source,
        LogFileName,
        PartInfo,
        NSI,
        Response,
        EDRecipient,

        #region Атрибуты для групп и пользователей

        WorkplaceNumber,
        Nick, // Краткое описание группы/пользователя
        /// <summary>
        /// Subject and BELTATRA_USERNAME equal Nick (27); Full continues at 28, and Title, Type,
        /// Comment, Tag and Reserved8 alias likewise, so Unknown ends at 33. Converting 27 to a
        /// name may give any of the three.
        /// </summary>
        Subject = Nick,
        BELTATRA_USERNAME = Nick,
        Full,
        Title = Full,
        Role,
        Type = Role,
        LastAccess,
        Comment = LastAccess,
        LastChange,
        Tag = LastChange,

        #endregion

        Hash,
        Reserved8 = Hash,

        #region Для обратной совместимости. BEGIN

        Unknown

        #endregion
    }
}
