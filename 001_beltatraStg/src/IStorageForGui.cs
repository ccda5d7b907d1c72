/*
 * Extends IStorage with what a user interface needs: descriptive properties such as name, count
 * and column names, change and insert events, Init and Done, existence checks, search by
 * FilterAttributes, listing of document dates, update, delete and clear of records, and a
 * BeginUpdate and EndUpdate pair.
 */
using System;
using System.Collections.Generic;

namespace beltatra.Stg
{
    public interface IStorageForGui : IStorage
    {
        string Name { get; }
        int Count { get; }
        IEnumerable<string> ColumnNames { get; }
        bool IsInited { get; }
        string NickName { get; }
        event EventHandler<NotifyEventArgs> OnChanged;
        event Action OnInserted;

        void Init();
        void Done();

        bool DoesExist(string recordId);

        /// <summary>
        /// Выборка данных по атрибутам
        /// </summary>
        string[] Find(FilterAttributes attributes);

        string[] GetEdDates();
        /// <summary>
        /// Unlike the overload above, takes a date and returns a list rather than an array.
        /// </summary>
        List<string> GetEdDates(DateTime date);
        void Update(string recordId, byte[] data, StorageAttributes attributes);
        void Delete(string recordId);
        void Clear();
        void BeginUpdate();
        void EndUpdate();
    }
}
