using System.Collections.Generic;

namespace beltatra.Stg
{
    /// <summary>
    /// Adds a lookup by the document's author, date and number.
    /// </summary>
    public interface IEdStorageAdapterForGates : IStorageAdapterForGates
    {
        /// <summary>
        /// Выбор по атрибутам документа
        /// </summary>
        List<StorageAttributes> SelectByEDRefId(string EDAuthor, string EDDate, string EDNo);
    }
}
