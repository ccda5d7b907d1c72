namespace beltatra.Stg
{
    /// <summary>
    /// Типы "атрибутов". Применяются для фильтрации данных и составления фильтр пакетов работой с хранилищами
    /// </summary>
    public enum AttributeType
    {
        /// <summary>
        /// Не используется
        /// </summary>
        Unknown,

        /// <summary>
        /// Строковый
        /// </summary>
        String,

        /// <summary>
        /// Числовой (целое)
        /// </summary>
        Int,

        /// <summary>
        /// Сумма в рублях (с копейками, т.е. 2 цифры после точки)
        /// </summary>
        Summa,

        /// <summary>
        /// Дата (YYYYMMDD, т.е. например 20140302)
        /// </summary>
        Date,

        /// <summary>
        /// Время(hh:mm:ss, т.е. например 10:22:00)
        /// </summary>
        Time,

        /// <summary>
        /// Электронный документ. Его (код) преобразуется в int для возможности сравнения больше/меньше/равно
        /// </summary>
        ED,

        /// <summary>
        /// Статус документа. Также к int для возможности сравнения
        /// </summary>
        State,

        /// <summary>
        /// Ид системы-источника
        /// </summary>
        Source,

        /// <summary>
        /// Контрольный код. Для формирования пакетов квитовки фильтрация требуется ТОЛЬКО по нему
        /// </summary>
        Control,

        /// <summary>
        /// Пользователь
        /// </summary>
        User
    }
}
