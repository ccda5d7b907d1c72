using obveza.Mq;
using System;
using IBM.WMQ;
using System.Collections.Generic;

namespace obveza.IbmMqTransport
{
    // класс для взаимодействия с IBM MQ через клиентскую библиотеку amqmdnet.dll 
    public class MqmDnetConnection : IMqConnection, IDisposable
    {
        // максимальное количество сообщений в списке
        private const int MaxListCount = 50;

        // максимальный суммарный объем сообщений в списке, байт
        private const uint SizeLimit = 104857600;

        /// <summary>
        /// Проверка установки соединения
        /// </summary>
        public bool Connected
        {
            // QueueManager is set to null after most MQ failures. That makes this false, and every
            // operation refuses to run until Connect builds a new manager.
            get { return QueueManager != null && QueueManager.IsConnected; } 
        }
        /// <summary>Результата установки соединения</summary>
        protected MqResult ConnectionResult { get; private set; }

        /// <summary>Создает объект соединения с MQ</summary>
        /// <param name="parameters">Параметры соединения</param>
        public MqmDnetConnection(MqConnectionParameters parameters)
        {
            // устанавливаем connect
            Connect(parameters);
        }

        /// <summary>Устанавливает связь с MQ</summary>
        /// <param name="parameters">Параметры соединения</param>
        internal void Connect(MqConnectionParameters parameters)
        {
            // Stored first, since the factory and every later call read host, channel, queues and
            // reply settings from it.
            Parameters = parameters;

            // проверяем загрузку клиентской библиотеки IBM MQ
            try
            {
                (new MQMessage()).WriteString(string.Empty);
            }
            catch (Exception e)
            {
                // If the probe write above fails, the client library could not be used. Only the
                // original exception's message text is kept.
                throw new MqException("amqmdnet.dll initialization error: " + e.Message);
            }

            // создаем фабрику для создания объекта соединения
            MqManagerFactory fm = new MqManagerFactory(Parameters);

            // если еще не подключались или подключение недоступно или
            // параметры в настройках изменились - пересоздаем объект соединения
            if (QueueManager == null || !QueueManager.IsConnected 
                || string.Compare(QueueManager.Name.Trim(), Parameters.QueueManager, true) != 0)
            {
                // закрываем соединение
                close();

                // The existing manager is kept only while it is connected and its name matches
                // Parameters.QueueManager, ignoring case and after trimming the blanks MQ pads
                // names with. Only MQException is translated below; other exceptions propagate
                // unchanged.
                try
                {
                    // создаем заново объект соединения
                    QueueManager = fm.CreateQueueManager(Parameters);

                    // если еще не подключился - поключаемся
                    if (!QueueManager.IsConnected)
                    {
                        // The constructor used by the factory normally connects already; this
                        // covers a manager returned unconnected.
                        QueueManager.Connect();
                    }
                }
                catch (MQException e)
                {
                    // Completion and reason codes travel in MqResult as well as in the message
                    // text.
                    throw new MqException("Open connection: the reason code is : " + e.ReasonCode.ToString(),
                        new MqResult(e.CompletionCode, e.ReasonCode));
                }
            }
        }

        /// <summary>Проверка работоспособности соединения</summary>
        public void check()
        {
            // если соединение не установлено
            if (!Connected)
            {
                // ошибка проверки требует исключительной ситуации
                throw new MqException("The connection is not established");
            }

            // Declared outside the try so the finally block can close whatever was opened.
            MQQueue q = null;

            // The check opens the output queue for output only and closes it again. This proves
            // the queue can be opened for put without sending anything. Unlike the read and write
            // methods, a failure here leaves QueueManager in place.
            try
            {
                // устанавливаем режим проверки
                QueueManager.OpenOptions = MQC.MQOO_OUTPUT;

                // открываем общую очередь
                q = QueueManager.AccessQueue(Parameters.OutputQueue, QueueManager.OpenOptions);
            }
            catch (MQException e)
            {
                // оработка исключительных ситуаций MQ
                throw new MqException("Check connection: the reason code is : " + e.ReasonCode.ToString(),
                                      new MqResult(e.CompletionCode, e.ReasonCode));
            }
            finally
            {
                // закрываем, если открылась
                if (q != null)
                {
                    q.Close();
                }
            }

        }

        /// <summary>
        /// закрытие соединения
        /// </summary>
        public void close()
        {
            // This overload rethrows MQ failures as MqException; Dispose uses close(false)
            // instead.
            close(true);
        }

        /// <summary>
        /// закрытие соединения
        /// </summary>
        public void close(bool throwMqExceptions)
        {
            // если соединение еще не востановлено - выходим
            if (QueueManager == null)
            {
                // Nothing has been created yet, or the manager was already dropped after an error.
                return;
            }

            try
            {
                // отсоединяемся
                if (QueueManager.IsConnected)
                {
                    // Each step runs only while its state still holds, so a manager that is
                    // already disconnected goes straight to Close.
                    QueueManager.Disconnect();
                }

                // закрываем соединение
                if (QueueManager.IsOpen)
                {
                    QueueManager.Close();
                }
            }
            catch (MQException e)
            {
                // сбрасываем признак установленного соединения
                QueueManager = null;
                // QueueManager is dropped before the optional throw, so after a failed close
                // Connect always builds a new manager.
                if (throwMqExceptions)
                {
                    // оработка исключительных ситуаций MQ
                    throw new MqException("Close connection: the reason code is : " + e.ReasonCode.ToString(),
                                          new MqResult(e.CompletionCode, e.ReasonCode));
                }
            }
        }

        /// <summary>
        /// Получение сообщений из очереди
        /// </summary>
        public List<MqMessageHeader> getMessages()
        {
            // если соединение не установлено
            if (!Connected)
            {
                // ошибка проверки требует исключительной ситуации
                throw new MqException("The connection is not established");
            }

            // объект для возврата результата
            List<MqMessageHeader> l = new List<MqMessageHeader>();

            // Declared outside the try so the finally block can close it.
            MQQueue q = null;

            // устанавливаем режим открытия очереди
            QueueManager.OpenOptions = MQC.MQOO_INPUT_SHARED + MQC.MQOO_INQUIRE + MQC.MQOO_BROWSE;

            // Browsing stops at the first of these: queue depth reached, 50 entries, or a running
            // total of at least SizeLimit bytes (100 MiB = 104857600). The size test runs before
            // each read, so the total can pass the limit by one message: 60 MiB plus 50 MiB gives
            // 110 MiB and two entries. CurrentDepth is evaluated on every pass.
            try
            {
                // открываем очередь общих вопросов в поиске сообщения
                q = QueueManager.AccessQueue(Parameters.InputQueue, QueueManager.OpenOptions);

                // параметры чтения сообщения
                MQGetMessageOptions getOptions = new MQGetMessageOptions();

                // первое сообщение
                getOptions.Options = MQC.MQGMO_BROWSE_FIRST;

                // цикл чтения сообщений пока не кончатся или превысим лимит
                // ограничиваем список количетом сообщений и объемом данных, байт
                uint allmessageslengths = 0;
                // спортивный интерес - MQ выдает нам ошибку совершенного вызова только когда оно ему надоест,
                // на обработке в 10 сообщений и 1 Гбайт за два запроса, поэтому все-таки приходится ограничивать и
                // общим количеством сообщений в списке.
                while (q.CurrentDepth != 0 && l.Count < q.CurrentDepth && l.Count < MaxListCount && allmessageslengths < SizeLimit)
                {
                    // получаем сообщение с уникальным ключем, 
                    // тут только заголовок и длина тела сообщения

                    // объект с сообщением
                    MQMessage cicsmessage = new MQMessage();

                    // выставление версии, иначе сообщение сбой
                    cicsmessage.Version = MQC.MQMD_VERSION_2;

                    // читаем первое сообщение в очереди
                    q.Get(cicsmessage, getOptions);

                    // уникальное сообщение читается далее
                    getOptions.Options = MQC.MQGMO_NO_WAIT + MQC.MQGMO_BROWSE_NEXT;

                    // суммируем длину сообщений в очереди
                    allmessageslengths += (uint) cicsmessage.MessageLength;

                    //  сохраняем в листе уникальные ключи сообщений
                    l.Add(new MqMessageHeader(cicsmessage.MessageId, cicsmessage.Format, cicsmessage.DataLength));

                }

                // Messages are only browsed here, so they stay on the queue for getMessage and
                // deleteMessage.
                return l;
            }
            catch (MQException e)
            {
                // пустая очередь не является ошибкой
                if (e.CompletionCode == MQC.MQCC_FAILED && e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // An empty queue or the end of the browse is a normal finish. The list is
                    // returned with whatever was collected, possibly nothing.
                    return l;
                }

                // сбрасываем признак установки соединения
                close(false);
                QueueManager = null;

                // оработка исключительных ситуаций MQ
                throw new MqException("getMessages: the reason code is : " + e.ReasonCode.ToString(),
                                      new MqResult(e.CompletionCode, e.ReasonCode));
            }
            finally
            {
                // если очередь была открыта - закрываем ее
                if (q != null)
                {
                    // The queue is closed on every path, including the early return above.
                    q.Close();
                }
            }
        }

        /// <summary>
        /// Получение первого сообщения из очереди
        /// </summary>
        public MqMessage getFirstMessage()
        {
            // если соединение не установлено
            if (!Connected)
            {
                // ошибка проверки требует исключительной ситуации
                throw new MqException("The connection is not established");
            }

            // возвращаемый ответ
            MqMessage l = null;

            // объект с сообщением
            MQMessage cicsmessage = new MQMessage();

            // выставление версии, иначе сообщение сбой
            cicsmessage.Version = MQC.MQMD_VERSION_2;

            // устанавливаем режим открытия очереди
            QueueManager.OpenOptions = MQC.MQOO_INPUT_SHARED + MQC.MQOO_INQUIRE + MQC.MQOO_BROWSE;

            MQQueue q = null;

            try
            {
                // открываем очередь
                q = QueueManager.AccessQueue(Parameters.InputQueue, QueueManager.OpenOptions);

                // если очередь не пустая
                if (q.CurrentDepth != 0)
                {   
                    // параметры получения сообщения
                    MQGetMessageOptions getOptions = new MQGetMessageOptions();

                    // первое сообшение
                    getOptions.Options = MQC.MQGMO_NO_WAIT + MQC.MQGMO_BROWSE_FIRST;

                    // получаем сообщение с уникальным ключем, 
                    q.Get(cicsmessage, getOptions);

                    // возвращаем ответ
                    l = new MqMessage(cicsmessage.MessageId, cicsmessage.Format, cicsmessage.ReadBytes((int)cicsmessage.MessageLength));
                }

                // Null means the depth was zero when checked. If the message disappears between
                // the depth check and the browse, that surfaces as an MqException instead.
                return l;
            }
            catch (MQException e)
            {
                // сбрасываем признак установки соединения
                close(false);
                QueueManager = null;

                // оработка исключительных ситуаций MQ
                throw new MqException("getFirstMessage: the reason code is : " + e.ReasonCode.ToString(),
                                      new MqResult(e.CompletionCode, e.ReasonCode));
            }
            finally
            {
                // освобождаем данные сообщения
                if (cicsmessage != null)
                {
                    // The body has already been copied out by ReadBytes, so the MQ buffer can be
                    // released on every path.
                    cicsmessage.ClearMessage();
                }

                // если очередь была открыта - закрываем ее
                if (q != null)
                {
                    q.Close();
                }
            }
        }

        /// <summary>
        /// Получение сообщения из очереди по 
        /// </summary>
        /// <param name="header">Ключ получаемого сообщения</param>
        /// <returns></returns>
        public MqMessage getMessage(MqMessageHeader header)
        {
            // если соединение не установлено
            if (!Connected)
            {
                // ошибка проверки требует исключительной ситуации
                throw new MqException("The connection is not established");
            }

            // возвращаемый ответ
            MqMessage l = null;

            // объект с сообщением
            MQMessage cicsmessage = new MQMessage();

            // установка версии, иначе сообщение сбой
            cicsmessage.Version = MQC.MQMD_VERSION_2;

            // устанавливаем уникальный идентификатор сообщения
            cicsmessage.MessageId = header.MessageId;

            MQQueue q = null;

            // The preset MessageId is the match key for the browse below, so it returns the first
            // message with that id. If none matches, MQRC_NO_MSG_AVAILABLE comes back. Unlike in
            // getMessages, that drops the manager and throws.
            try
            {
                // устанавливаем режим открытия очереди
                QueueManager.OpenOptions = MQC.MQOO_INPUT_SHARED + MQC.MQOO_INQUIRE + MQC.MQOO_BROWSE;

                // открываем очередь
                q = QueueManager.AccessQueue(Parameters.InputQueue, QueueManager.OpenOptions);

                // параметры получения сообщения
                MQGetMessageOptions getOptions = new MQGetMessageOptions();

                // первое сообшение
                getOptions.Options = MQC.MQGMO_NO_WAIT + MQC.MQGMO_BROWSE_FIRST;

                // получаем сообщение с уникальным ключем, 
                q.Get(cicsmessage, getOptions);

                // возвращаем ответ
                l = new MqMessage(cicsmessage.MessageId, cicsmessage.Format, cicsmessage.ReadBytes((int)cicsmessage.MessageLength));

                // The message is only browsed; it stays on the queue until deleteMessage removes
                // it.
                return l;
            }
            catch (MQException e)
            {
                // сбрасываем признак установки соединения
                close(false);
                QueueManager = null;

                // оработка исключительных ситуаций MQ
                throw new MqException("getMessage: the reason code is : " + e.ReasonCode.ToString(),
                                      new MqResult(e.CompletionCode, e.ReasonCode));
            }
            finally
            {
                // освобождаем данные сообщения
                if (cicsmessage != null)
                {
                    cicsmessage.ClearMessage();
                }

                if (q != null)
                {
                    q.Close();
                }
            }
        }

        /// <summary>
        /// Постановка сообщения в очередь
        /// </summary>
        /// <param name="format">формат</param>
        /// <param name="data">данные сообщения</param>
        /// <returns></returns>
        public string putMessage(string format, byte[] data)
        {
            // если соединение не установлено
            if (!Connected)
            {
                // ошибка проверки требует исключительной ситуации
                throw new MqException("The connection is not established");
            }

            // формирование объекта сообщения
            MQMessage mqMessage = MakeOutputMessage(new MqMessage(format, data));

            // параметры очереди для подтверждения
            mqMessage.ReplyToQueueManagerName = Parameters.ReplyQueueManager;
            mqMessage.ReplyToQueueName = Parameters.ReplyQueue;

            // QueueManager.Put opens OutputQueue on the manager named by Parameters.QueueManager,
            // puts the message and closes the queue in one call, so no MQQueue is kept here.
            try
            {   
                // режим открытия - только запись
                QueueManager.OpenOptions = MQC.MQOO_OUTPUT;

                MQPutMessageOptions putOptions = new MQPutMessageOptions();

                // отсылка уведомления - постановка в очередь
                QueueManager.Put(Parameters.OutputQueue, Parameters.QueueManager, mqMessage, putOptions);

                // After the put, the descriptor holds the message id the queue manager assigned or
                // kept, returned here as a hex string.
                return MqMessage.GetIdHexString(mqMessage.MessageId);
            }
            catch (MQException e)
            {
                // сбрасываем признак установки соединения
                close(false);
                QueueManager = null;

                // оработка исключительных ситуаций MQ
                throw new MqException("putMessage: the reason code is : " + e.ReasonCode.ToString(),
                                      new MqResult(e.CompletionCode, e.ReasonCode));
            }
            finally
            {
                // освобождение буфера от сообщения
                mqMessage.ClearMessage();
            }
        }

        /// <summary>Формирует объект сообщения для последующей отсылки в очередь</summary>
        /// <param name="item">содержит формат и данные сообщения</param>
        /// <returns></returns>
        private MQMessage MakeOutputMessage(MqMessage item)
        {
            // формирование объекта сообщения
            MQMessage mqMessage = new MQMessage();

            // !!! без версии 2 параметры очередь подтверждения не передаются
            mqMessage.Version = MQC.MQMD_VERSION_2;

            // установим не истекать
            mqMessage.Expiry = MQC.MQEI_UNLIMITED;

            // кодировка текста
            mqMessage.Encoding = MQC.MQENC_INTEGER_REVERSED + MQC.MQENC_DECIMAL_REVERSED + MQC.MQENC_FLOAT_IEEE_REVERSED;

            // разрешена сегментация
            mqMessage.MessageFlags = MQC.MQMF_SEGMENTATION_ALLOWED;

            // установка типа сообщения
            mqMessage.MessageType = MQC.MQMT_DATAGRAM;

            // тип запрашиваемых отчетов
            mqMessage.Report = Parameters.ReportType;

            // устанавливаем формат сообщения, кодируя и дополняя остаток byte=0, чтоб было 8 байт
            mqMessage.Format = string.Format("{0,-8}", item.Format);

            // The format above is padded with spaces, not zero bytes: "MQSTR" becomes "MQSTR   ",
            // and a value longer than 8 characters is not cut. MQMI_NONE makes the queue manager
            // generate a unique id on put.
            if (Parameters.ConnectionType == MqConnectionType.Point_to_Point)
            {
                // для соединения point to point сбрасываем идентификатор сообщения
                mqMessage.MessageId = MQC.MQMI_NONE;
            }

            // кладем данные в сообщения
            mqMessage.Write(item.Data, 0, item.Data.Length);

            // The caller owns the returned message and must call ClearMessage; putMessage does so
            // in its finally block.
            return mqMessage;
        }


        /// <summary>Удаление сообщения из очереди</summary>
        /// <param name="header">ключ удаляемого сообщения</param>
        public void deleteMessage(MqMessageHeader header)
        {
            // если соединение не установлено
            if (!Connected)
            {
                // ошибка проверки требует исключительной ситуации
                throw new MqException("The connection is not established");
            }

            // объект с сообщением
            MQMessage cicsmessage = new MQMessage();

            // установка уникального идентификатора сообщения
            cicsmessage.MessageId = header.MessageId;

            MQQueue q = null;

            // INPUT_AS_Q_DEF takes shared or exclusive input from the queue definition. The get
            // below has no browse option, so it removes the message whose id was preset, and
            // nothing is returned. If no message matches, the manager is dropped and MqException
            // is thrown.
            try
            {
                // режим открытия - на чтение и удаление
                QueueManager.OpenOptions = MQC.MQOO_INPUT_AS_Q_DEF + MQC.MQOO_INQUIRE + MQC.MQOO_BROWSE;

                // открываем очередь
                q = QueueManager.AccessQueue(Parameters.InputQueue, QueueManager.OpenOptions);

                // параметры чтения сообщения
                MQGetMessageOptions getOptions = new MQGetMessageOptions();       

                // Accepting truncation lets the get complete and remove the message even if its
                // body does not fit the buffer; the body is discarded.
                getOptions.Options = MQC.MQGMO_ACCEPT_TRUNCATED_MSG;

                // читаем сообщение по уникальному идентификатору
                q.Get(cicsmessage, getOptions);

            }
            catch (MQException e)
            {
                // сбрасываем признак установки соединения
                close(false);
                QueueManager = null;

                // оработка исключительных ситуаций MQ
                throw new MqException("deleteMessage: the reason code is : " + e.ReasonCode.ToString(),
                                      new MqResult(e.CompletionCode, e.ReasonCode));
            }
            finally
            {
                // освобождаем данные сообщения
                if (cicsmessage != null)
                {
                    cicsmessage.ClearMessage();
                }

                // если очередь была открыта - закрываем ее
                if (q != null)
                {
                    q.Close();
                }
            }
        }


        #region Члены IDisposable

        /// <summary>
        /// Освобождение ресурсов IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The connection is already closed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>Закрытие соединения при завершении работы</summary>
        ~MqmDnetConnection()
        {
            // On the finalizer path, close(false) keeps MQException from escaping the finalizer
            // thread.
            Dispose(false);
        }

        #region Члены IDisposable

        /// <summary>
        /// Set after the first close, so repeated Dispose calls and the finalizer do nothing more.
        /// </summary>
        private bool disposedValue = false; // Для определения излишних вызовов

        /// <summary>Освобождение ресурсов IDisposable</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // close(false) swallows MQException, so Dispose does not throw one. When that
                // happens the manager is dropped.
                close(false);
                disposedValue = true;

            }

        }

        #endregion
        #endregion

        /// <summary>Connection parameters</summary>
        MqConnectionParameters Parameters;

        /// <summary>IBM MQ object model</summary>
        MQQueueManager QueueManager = null;
    }
}
