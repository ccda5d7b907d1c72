using cos.Ufebs;

namespace beltatra.Stg
{
    /// <summary>
    /// Адаптер для входных пакетов. Согласно ТЗ, протоколу обмена и здравому смыслу у входных пакетов обязательно указание ид пакета и его даты. Таким образом можно вычленить атрибуты пакета
    /// </summary>
    public interface IInputStorageAdapterForGates : IEdStorageAdapterForGates
    {
        /// <summary>
        /// Return record ids.
        /// </summary>
        string[] FindInputErrors();
        string[] FindSent();
        /// <summary>
        /// Checks whether a document with this author, date and number reference is already stored.
        /// </summary>
        bool ExistsEdRefId(string edAuthor, string edDate, string edNo);

        /// <summary>
        /// Обновляет статус документа. Ограничения описаны в протоколе
        /// </summary>
        /// <param name="recordId">ид записи в БД</param>
        /// <param name="state">статус документа</param>
        /// <param name="response">атрибут Response документа</param>
        void UpdateState(string recordId, DocState state, string response);

        /// <summary>
        /// Принудительно обновляет статус документа, неважно, возможно это или нет по правилам документооборота
        /// Нужно для аварийной ситуации
        /// </summary>
        /// <param name="recordId">ид записи в БД</param>
        /// <param name="state">статус документа</param>
        void UpdateStateForced(string recordId, DocState state);
    }
}
