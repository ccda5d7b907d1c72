using obveza.Logs;
using beltatra.Gate.Properties;
using System.Collections.Generic;
using System.Linq;

namespace beltatra.Gate.SAX
{
    /// <summary>
    /// Сообщение типа SWIFT MT
    /// </summary>
    public class SwiftMtGateMessage : GateMessage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public SwiftMtGateMessage(string gateName, string fullFilename, bool isLastFile = true)
            : base(gateName, fullFilename, true)
        {
            // Defaults to true, so a file handled on its own counts as the last of its batch.
            IsLastFile = isLastFile;
        }

        /// <summary>
        /// Последний файл пачки
        /// </summary>
        public bool IsLastFile { get; }

        /// <summary>
        /// Сообщение начала обработки файла
        /// </summary>
        public override void reportEnter()
        {
            ObvezaLog.PrintFileName(LogMsgTypes.Info, GateName, Filename,
                string.Format(Resource.beltatraGateLogFileProcessingStarted, FullFilename));
        }
    }

    /// <summary>
    /// Пачка сообщений типа SWIFT MT
    /// </summary>
    public class SwiftMTsGateMessage : GateMessage
    {
        /// <summary>
        /// Сообщения пачки
        /// </summary>
        public IReadOnlyList<SwiftMtGateMessage> Messages { get; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public SwiftMTsGateMessage(string gateName, string filename, IReadOnlyList<SwiftMtGateMessage> messages) : base(gateName, null, true)
        {
            // The base gets a null full path because a batch has no single source file; Filename
            // is set here so logs still name the batch.
            Messages = messages;
            Filename = filename;
        }

        /// <summary>
        /// Закрывает все файлы
        /// </summary>
        public override void CloseSource()
        {
            // Each message owns its own source, so closing the batch means closing every member.
            foreach (var message in Messages)
            {
                message.CloseSource();
            }
        }

        /// <summary>
        /// Удаляет все файлы источники
        /// </summary>
        public void DeleteSources()
        {
            foreach (var message in Messages)
            {
                message.DeleteSourceFile();
            }
        }

        /// <summary>
        /// Закрывает и удаляет все файлы-источники
        /// </summary>
        protected override void ClearSources()
        {
            // Files are closed before deletion, since an open source file may not be deletable.
            CloseSource();
            DeleteSources();
        }

        /// <summary>
        /// Сообщение об окончании работы
        /// </summary>
        public override void reportLeave()
        {
            // Base logging runs first; the member list follows only for a non-empty batch, so an
            // empty batch logs no file list.
            base.reportLeave();
            //Добавляем в лог обработанные сообщения
            if (Messages.Count > 0)
            {
                var filenames = new string[Messages.Count];
                for (var i = 0; i < Messages.Count; i++)
                {
                    filenames[i] = Messages[i].Filename;
                }

                // With files a and b this gives "a, \n\tb", one name per indented line after the
                // heading.
                var messageText = string.Join(", \n\t", filenames);

                ObvezaLog.PrintFileName(LogMsgTypes.Info, GateName, Filename, "Обработаны файлы: \n\t" + messageText);
            }
        }
    }

}
