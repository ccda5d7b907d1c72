using System;
using obveza.Transport;

namespace beltatra.Common.Tools
{
    /// <summary>
    /// созданные директивы на изменения
    /// </summary>
    public enum Action
    {
        /// <summary>
        /// The numeric values may be stored or compared elsewhere, so keep them fixed.
        /// </summary>
        CREATE = 0,
        DELETE = 1
    }

    /// <summary>
    /// Информация о файле в очереди на обработку
    /// Расширяет QueueFileInfo полем Action
    /// </summary>
    public class TFileInfo : QueueFileInfo
    {
        /// <summary>
        /// Директива, созданная на создание или удаление
        /// </summary>
        public Action Action { get; protected set; }

        /// <summary>
        /// Загружает директиву по файловому имени
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="action"></param>
        public void Init(string filename, Action action)
        {
            Init(filename);
            Action = action;
        }

        /// <summary>
        /// Загружает директиву по ссылке на файл в очереди источника данных
        /// </summary>
        /// <param name="sourceItem"></param>
        public override void Init(SourceItem sourceItem)
        {
            base.Init(sourceItem);
            // Items from a source queue always count as creations; only the filename overload sets
            // DELETE.
            Action = Action.CREATE;
        }
    }
}
