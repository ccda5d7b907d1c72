using System.Collections.Generic;

namespace beltatra.Stg
{
    /// <summary>
    /// Gates for sent documents look records up by message id.
    /// </summary>
    public interface ISendStorageAdapterForGates : IStorageAdapterForGates
    {
        /// <summary>
        /// Выбор по ид сообщения. Может вернуть пустую коллекцию
        /// </summary>
        List<StorageAttributes> SelectByMessageId(string messageId);
        /// <summary>
        /// Выбор по АВТОРСКОМУ ид сообщения (проставляет отправитель). Очевидно надо только для квитовок
        /// </summary>
        /// <param name="appMessageId">ид сообщения</param>
        /// <returns>может вернуть пустую коллекцию</returns>
        List<StorageAttributes> SelectByAppMessageId(string appMessageId);
        /// <summary>
        /// Return record ids.
        /// </summary>
        string[] FindTransmitted();
        string[] FindSendErrors();
    }
}
