using System.IO;

namespace beltatra.Stg
{
    /// <summary>
    /// Common contract for every storage. Each record is its data plus a set of attributes and is
    /// addressed by the string id that Insert returns. Stream, byte array and file path inputs are
    /// alternative ways to supply the same data.
    /// </summary>
    public interface IStorage
    {
        /// <summary>
        /// Создает пустые атрибуты, готовые к использованию
        /// </summary>
        StorageAttributes CreateAttributes();

        /// <summary>
        /// Добавляет новую запись
        /// </summary>
        /// <param name="data">данные, сохраняемые в БД</param>
        /// <param name="attributes">атрибуты записи. Часть из них определена отдельной структурой, а часть может быть любыми данными пользователя</param>
        /// <returns>ид созданной записи</returns>
        string Insert(Stream data, StorageAttributes attributes);

        /// <summary>
        /// Добавляет новую запись
        /// </summary>
        /// <param name="data">данные, сохраняемые в БД</param>
        /// <param name="attributes">атрибуты записи. Часть из них определена отдельной структурой, а часть может быть любыми данными пользователя</param>
        /// <returns>ид созданной записи</returns>
        string Insert(byte[] data, StorageAttributes attributes);

        /// <summary>
        /// Добавляет новую запись
        /// </summary>
        /// <param name="sourceFilename">имя файла источника данных, сохраняемых в базе данных (из файловой системы)</param>
        /// <param name="attributes">атрибуты записи. Часть из них определена отдельной структурой, а часть может быть любыми данными пользователя</param>
        /// <returns>ид созданной записи</returns>
        string Insert(string sourceFilename, StorageAttributes attributes);

        /// <summary>
        /// Выбор записи по ид записи
        /// </summary>
        /// <param name="recordId">ид записи</param>
        /// <param name="data">данные записи</param>
        /// <param name="recordAttributes">атрибуты записи</param>
        /// <returns>возвращает результат вызова</returns>
        bool Select(string recordId, out byte[] data, out StorageAttributes recordAttributes);

        /// <summary>
        /// Возвращает атрибуты записи по ее ид
        /// </summary>
        /// <param name="recordId">ид записи</param>
        /// <param name="recordAttributes">атрибуты записи</param>
        void SelectAttributes(string recordId, out StorageAttributes recordAttributes);

        /// <summary>
        /// Возвращает данные записи по ее ид
        /// </summary>
        /// <param name="recordId">ид записи</param>
        /// <param name="data">данные записи</param>
        bool SelectData(string recordId, out byte[] data);

        /// <summary>
        /// Возвращает данные записи
        /// </summary>
        /// <param name="recordId">ид записи</param>
        /// <param name="destinationFileName">имя файла для сохранения данных</param>
        void SelectFile(string recordId, string destinationFileName);

        /// <summary>
        /// Обновляет АТРИБУТЫ записи
        /// </summary>
        /// <param name="recordId">ид записи</param>
        /// <param name="attributes">атрибуты записи</param>
        void UpdateAttributes(string recordId, StorageAttributes attributes);
    }
}
