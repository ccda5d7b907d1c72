/*
 * Gate agent that takes files from the configured agent input directory and passes them through
 * two queue processors sharing one concurrent queue. Each queue item records in NextProcessor
 * which processor currently owns it. The SOAP processor validates the file, reads the user SOAP
 * envelope, checks the reference for duplicates and performs the envelope; on success it hands the
 * item to the saver, which leads to storeMessage. With duplicate checking on, a reference is
 * registered in process and unregistered when processing fails or after the save attempt. In Debug
 * mode with an output directory, a stored message is marked StatusReceived and raised as an
 * outgoing message.
 */
using cos.Ufebs;
using obveza.Logs;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Common.Tools;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Directories = beltatra.Cfg.Helpers.Directories;

namespace beltatra.Gate.SAX
{
    /// <summary>
    /// Шлюз - агент.
    /// Отправка подготовленных данных на сторону СЭД клиента, получение подтверждения.
    /// </summary>
    public class GateAgent : FileRegistratorGate
    {
        /// <summary>
        /// Set by initialize to the validation setting; false before that.
        /// </summary>
        private bool _useLog;
        /// <summary>
        /// Shared by both processors; an item moves between them only by reassigning its
        /// NextProcessor.
        /// </summary>
        private readonly ConcurrentQueue<QueueItem> _queue = new ConcurrentQueue<QueueItem>();
        /// <summary>
        /// Holds references currently in processing for this gate instance, so two files with the
        /// same reference cannot be processed at once.
        /// </summary>
        private readonly EdRefIdDuplicatesChecker _edRefIdDuplicatesChecker = new EdRefIdDuplicatesChecker();

        /// <summary>
        /// Обработчик очереди
        /// </summary>
        private readonly AQueueProcessor _performSoapQueueProcessor;
        /// <summary>
        /// Обработчик очереди
        /// </summary>
        private readonly AQueueProcessor _storeQueueProcessor;

        /// <summary>
        /// Журналировать поиск файлов в каталоге.
        /// </summary>
        protected override bool UseLog
        {
            get
            {
                return _useLog;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public GateAgent()
            : base(Resource.gateAgentName, GateComponentType.AgentGate)
        {
            // Input comes from the agent section of the configuration, output goes to the exchange
            // send directory.
            incDir = beltatraCfg.Agent.In;
            outDir = Directories.Exchange.Snd;

            _fileRegistrator = new TFileQueue(registerFile);

            // The SOAP processor and the saver get separate delay settings.
            _performSoapQueueProcessor = new AgentQueueProcessor(this, _queue, new AdaptiveDelay(100, 5));
            _storeQueueProcessor = new QueueSaver<QueueItem>(this, _queue, new AdaptiveDelay(50, 4));

            QueueProcessors = new AQueueProcessor[] { _performSoapQueueProcessor, _storeQueueProcessor };
        }

        /// <summary>
        /// Добавление файла в очередь
        /// </summary>
        protected override void registerMessage(GateMessage message)
        {
            // New items are owned by the SOAP processor, so the saver skips them until SOAP
            // processing succeeds.
            _queue.Enqueue(new QueueItem(message, _performSoapQueueProcessor));
        }
        
        /// <summary>
        /// Выполняет инициализацию шлюза-агента.
        /// </summary>
        /// <returns>Возвращает <see langword="true"/>, если инициализация выполнена успешно, и <see langword="false"/> - в противном случае.</returns>
        public override bool initialize()
        {
            // Загружаем параметры шлюза из конфигурационного файла.
            _isNeedValidation = beltatraCfg.Agent.Validate;
            // Directory search is logged exactly when validation is enabled.
            _useLog = _isNeedValidation;

            printLog(LogMsgTypes.Info, Resource.gateInputDir + incDir + (beltatraCfg.Agent.InEnabled ? Resource.gateDirectoryEnabled : Resource.gateDirectoryDisabled));
            printLog(LogMsgTypes.Info, Resource.gateOutputDir + outDir);
            printLog(LogMsgTypes.Info, Resource.gateAgentValidation + (beltatraCfg.Agent.Validate ? Resource.gateDoControl : Resource.gateDoNotControl));

            // Always returns true; the configuration is only read and logged here.
            return true;
        }

        /// <summary>
        /// Проверяет, можно ли запустить обработчик.
        /// Если обработка не разрешена конфигурацией, возвращает <see langword="false" />.
        /// Имея обработку разрешенной, проверяет, существует ли каталог для сканирования файлов.
        /// </summary>
        /// <returns>Возвращает <see langword="true" />, если обработчик разрешен конфигурацией
        /// и каталоги для обработки существуют; возвращает <see langword="false" /> - в
        /// противном случае.
        /// </returns>
        public override bool IsStartEnabled()
        {
            // The Unusable work mode blocks the start regardless of directories.
            if (beltatraCfg.BeltatraWorkMode == BeltatraWorkMode.Unusable)
                return false;

            // A disabled input directory returns false without logging; an enabled but missing one
            // logs an error and also returns false.
            if (beltatraCfg.Agent.InEnabled)
            {
                if (Directory.Exists(incDir))
                {
                    return true;
                }
                printLog(LogMsgTypes.Error, Resource.gateDirectoryUnaviable + incDir);
            }

            return false;
        }

        /// <summary>
        /// Создает сообщение, требующее подготовки, при этом должно быть присвоено SourceGateMessage.MessageSource
        /// </summary>
        protected override GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
        {
            // Passes UseLog so the message's logging follows the validation setting.
            return new UfebsGateMessage(GateName, queueFileInfo.FullName, UseLog);
        }

        /// <summary>
        /// Сохраняет обработанное сообщение в хранилище.
        /// </summary>
        protected override void storeMessage(AProcessedMessage processedMessage,
                                             ASourceGateMessage message)
        {
            // Null when the processed message is not a client message; then both the duplicate
            // release and the Debug branch are skipped.
            var clientProcessedMessage = processedMessage as AClientProcessedMessage;

            try
            {
                // An exception here propagates after the finally block, leaving
                // MoveToErrorStgIfError set so performErrorExtension moves the file to error
                // storage.
                processedMessage.Save(BeltatraStg.GateStorages.Input);

                //Сохранили - больше удалять не надо
                message.MoveToErrorStgIfError = false;

                // Sources are cleared only after a successful save.
                message.ClearSources(true);
            }
            finally
            {
                // Runs whether or not the save succeeded, releasing the reference registered in
                // process so a later file with it is accepted again.
                if (beltatraCfg.Processing.UseDuplicateCheck)
                {
                    if (clientProcessedMessage?.ProcessingData?.EdRefId != null)
                    {
                        _edRefIdDuplicatesChecker.Unregister(
                            clientProcessedMessage.ProcessingData.EdRefId);
                    }
                }
            }

            // Debug mode only: the stored record is marked StatusReceived and its processing data
            // passed on as an outgoing message.
            if (beltatraCfg.Mode == WorkMode.Debug && !string.IsNullOrEmpty(outDir) && clientProcessedMessage != null)
            {
                clientProcessedMessage.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.StatusReceived);
                InvokeOnOutMessage(clientProcessedMessage.ProcessingData);
            }
        }

        /// <summary>
        /// Перемещает сообщение в хранилище ошибок, если это требуется.
        /// </summary>
        protected override bool performErrorExtension(Exception error, ASourceGateMessage message)
        {
            // The flag is set at the start of processAgentSoap and cleared after a successful
            // save, so only failures before the save move the message; the method always returns
            // true.
            if (message.MoveToErrorStgIfError)
            {
                message.putMessageToErr(error);
            }
            return true;
        }

        /// <summary>
        /// Обработка исходного сообщения
        /// </summary>
        protected AProcessedMessage process(GateMessage sourceGateMessage)
        {
            {
                // Validation runs only for UfebsGateMessage, the type createIncomeGateMessage
                // produces.
                var ufebsGateMessage = sourceGateMessage as UfebsGateMessage;
                if (ufebsGateMessage != null)
                {
                    validate(ufebsGateMessage.FullFilename, ufebsGateMessage.LogFilename);
                }
            }

            var envelope = new IsolatedUserSoapEnvelopeHelper.IsolatedUserSoapEnvelopeFromUser(
                sourceGateMessage.InputStream, true);

            // Taken before registration so the catch block can release the same reference.
            var edRefId = envelope.RefID;
            var processingData = new AgentMessageProcessingData(sourceGateMessage.Filename,
                                                                new IsolatedUserSoapEnvelopeHelper(envelope));
            var processedMessage = new AgentGateProcessedMessage(sourceGateMessage.GateName,
                                                                 processingData);

            if (beltatraCfg.Processing.UseDuplicateCheck)
            {
                // Register returning false means the reference is already in processing; the
                // exception is thrown before the try, so nothing is unregistered.
                if (!_edRefIdDuplicatesChecker.Register(edRefId))
                {
                    throw new GateSaxException(Resource.gateDuplicateCheckFailedException);
                }
            }
            try
            {
                if (beltatraCfg.Processing.UseDuplicateCheck)
                {
                    // Second check against records already saved in the input storage, not just
                    // those in processing.
                    if (processedMessage.EnvelopeHelper.existsInStorage(BeltatraStg.GateStorages.Input))
                    {
                        throw new GateSaxException(Resource.gateDuplicateCheckFailedException);
                    }
                }
                processedMessage.EnvelopeHelper.performEnvelope(beltatraCfg.Envelope.To, GateName);

                return processedMessage;
            }
            catch (Exception) when (beltatraCfg.Processing.UseDuplicateCheck)
            {
                _edRefIdDuplicatesChecker.Unregister(edRefId);
                throw;
            }
       }

        /// <summary>
        /// Обработка делегирована потоку из очереди
        /// </summary>
        private bool processAgentSoap(QueueItem item)
        {
            // Returns false if the source cannot be opened; otherwise the result of
            // processGateMessage, with the processed message stored on the item inside the
            // callback.
            return doProcessingStateArea(() =>
            {
                if (!openMessageSource(item.Message))
                {
                    return false;
                }

                // Set before enter so any later failure moves the file to error storage.
                item.Message.MoveToErrorStgIfError = true;

                enter(item.Message);

                return processGateMessage(item.Message, () =>
                {
                    item.ProcessedMessage = process(item.Message);
                });
            });
        }

        /// <summary>
        /// Обработчик очереди входящих SOAP-сообщений
        /// </summary>
        protected class AgentQueueProcessor : AQueueProcessor
        {
            private readonly GateAgent _gate;
            private readonly ConcurrentQueue<QueueItem> _queue;

            public AgentQueueProcessor(
                GateAgent gate,
                ConcurrentQueue<QueueItem> queue,
                AdaptiveDelay delay)
                : base(delay)
            {
                _gate = gate;
                _queue = queue;
            }

            protected override bool processIteration(out bool error)
            {
                try
                {
                    // An empty queue means no work and no error.
                    if (_queue.Count == 0)
                    {
                        return error = false;
                    }

                    var hadError = false;
                    var processed = false;

                    // Items are processed in parallel, so processAgentSoap and the duplicate
                    // checker are used from several threads; the ConcurrentQueue enumerator works
                    // on a snapshot, so items added meanwhile wait for the next iteration.
                    Parallel.ForEach(_queue, (item, state) =>
                    {
                        // Break stops new iterations but does not leave this delegate, so the
                        // current item is still processed.
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            state.Break();
                        }

                        // Items owned by the saver are skipped.
                        if (!ReferenceEquals(item.NextProcessor, this))
                        {
                            return;
                        }

                        if (_gate.processAgentSoap(item))
                        {
                            // On failure the item keeps this processor as its owner.
                            item.NextProcessor = _gate._storeQueueProcessor;
                        }
                        else
                        {
                            // Both flags are written from several threads but only ever set to
                            // true.
                            hadError = true;
                        }

                        processed = true;
                    });

                    error = hadError;
                    // Returns true if any item was handled; error reports whether any of them
                    // failed.
                    return processed;
                }
                catch (Exception e)
                {
                    logException(_gate.GateName, e);
                    // Logs the exception, sets error to true and returns false.
                    return !(error = true);
                }
            }
        }
    }
}
