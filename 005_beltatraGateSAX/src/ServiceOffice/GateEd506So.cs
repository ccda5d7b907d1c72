/*
 * Turns incoming ISO files named date#type#sender#receiver#number into ED506 documents in
 * service-office work mode, and moves each file through one shared queue. registerMessage adds
 * every file tagged with the envelope builder. Ed506QueueProcessor picks up the items tagged with
 * itself and runs processEd506 and processEd506Message on each. It then retags the item to the
 * saver on success, or to the remover when the input file has vanished. The three processors share
 * one ConcurrentQueue and pass work on only by changing each item's CurrentProcessor. StoreMessage
 * saves the result, clears and removes the source, and in chain mode marks the document for
 * output.
 */
namespace beltatra.Gate.SAX.ServiceOffice
{
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using beltatra.Gate.ProcessingData;
    using beltatra.Gate.QueueProcessing;
    using beltatra.Gate.SAX;
    using beltatra.Gate.SAX.Properties;
    using beltatra.Cfg;
    using beltatra.Cfg.ConfigMappers;
    using beltatra.Cfg.Helpers;
    using beltatra.Common;
    using beltatra.Common.Tools;
    using beltatra.Common.Tools.Helpers;
    using beltatra.Stg;
    using obveza.Logs;
    using obveza.Ufebs;
    using obveza.Ufebs.Enums;
    using cos.Ufebs;
    using cos.Ufebs.Serialization;
    using obveza.Tools.Extensions;
    using beltatra.Cfg.EnumTypes;

    /// <summary>
    /// Шлюз ЭД-506 для сервисного бюро
    /// </summary>
    internal sealed class GateEd506So : FileRegistratorGate
    {
        /// <summary>
        /// Формирователь конвертов подписи из входящих ЭД
        /// </summary>
        private readonly AQueueProcessor _makeKaQueueProcessor;

        /// <summary>
        /// Удаление обработанных файлов
        /// </summary>
        private readonly AQueueProcessor _removeItemQueueProcessor;

        /// <summary>
        /// Receives items whose ED506 was built, once the builder sets their CurrentProcessor to
        /// this instance.
        /// </summary>
        private readonly AQueueProcessor _storeQueueProcessor; // Обработчик для записи сообщений в выходной каталог


        /// <summary>
        /// Очередь файлов-сообщений для формирования конвертов подготовки сообщений ЭД506 к обработке
        /// </summary>
        private readonly ConcurrentQueue<QueueItem> _queue = new ConcurrentQueue<QueueItem>();

        /// <summary>
        /// Static, so one parser serves every instance of this gate; IsoDocument.Parse uses it to
        /// split an ISO file into session number, format type and document.
        /// </summary>
        private static readonly Iso20022AttributesParser _isoAttributesParser =
            new Ed506IsoAttributesParser(); // Для определения отдельных частей iso-файла


        /// <inheritdoc />
        protected override bool IsGateEnabled => beltatraCfg.IsServiceOfficeWorkMode();


        /// <summary>
        /// All three processors get the same _queue, and QueueProcessors lists them so that they
        /// can run side by side over it.
        /// </summary>
        public GateEd506So(beltatra.Gate.MessageRegistrar.IMessageRegistrarFactory registrarFactory)
            : base(Resource.serviceOfficeSwiftMxNameEd506, GateComponentType.GateEd506So, registrarFactory,
                   beltatraCfg.CasTransport, beltatraCfg.ServiceOffice.SwiftMx506)
        {
            _makeKaQueueProcessor = new Ed506QueueProcessor(
                gate: this,
                queue: _queue,
                delay: new AdaptiveDelay(minStep: 100, gravityMultiplier: 5));
            _removeItemQueueProcessor = new QueueItemRemover<QueueItem>(GateName, _queue, new AdaptiveDelay(minStep: 50, gravityMultiplier: 4));
            _storeQueueProcessor = new QueueSaver<QueueItem>(this, _queue, new AdaptiveDelay(minStep: 50, gravityMultiplier: 4));
            QueueProcessors = new[]
            {
                _makeKaQueueProcessor,
                _removeItemQueueProcessor,
                _storeQueueProcessor,
            };
        }


        /// <summary>
        /// Blocks the caller while more than 500 items are queued, polling every 100 ms. Once
        /// cancellation is requested the wait ends and the item is still enqueued.
        /// </summary>
        protected override void registerMessage(GateMessage message)
        {
            // Тормоз на старт потока, если идет интенсивное поступление файлов в выходной каталог
            while (_queue.Count > 500 && !_cancellationTokenSource.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }

            // New items start with the envelope builder, because it only selects items whose
            // CurrentProcessor is itself.
            _queue.Enqueue(new QueueItem(message, _makeKaQueueProcessor));
        }


        /// <summary> Инициализация шлюза. </summary>
        public override bool initialize()
        {
            PrintInputSourceParameters();
            return true;
        }


        /// <summary>
        /// Saves first, then clears the sources and deletes the input file. A failed save therefore
        /// leaves the input file in place.
        /// </summary>
        protected override void StoreMessage(RegistratorQueueItem queueItem)
        {
            // Запись в хранилище
            queueItem.ProcessedMessage.Save(BeltatraStg.GateStorages.Input);

            // Очистка источников сообщения после обработки
            queueItem.SourceMessage.ClearSources(true);

            // Удаление входного файла из папки "ForSA/In"
            Remove(queueItem.SourceMessage);

            // Печать сообщения в папку ForCB.Out и меняем статус
            if (beltatraCfg.Mode == WorkMode.ServiceOfficeChain)
            {
                // Processed messages of any other type skip the status update and the out
                // notification.
                if (queueItem.ProcessedMessage is AClientProcessedMessage edMessage)
                {
                    // Runs after Save, on the record that Save just wrote.
                    edMessage.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.ServiceOfficeCbOut);
                    InvokeOnOutMessage(edMessage.ProcessingData);
                }
            }
        }


        /// <summary>
        /// Ignores the error text and the exception and only calls done().
        /// </summary>
        protected override void performFatalError(string errorText, Exception fatalException)
        {
            done();
        }


        /// <summary>
        /// Returns null without throwing when the file registrar finds the file missing or
        /// read-only. Every other failure throws GateSaxException, and all problems with the name
        /// are gathered into a single message.
        /// </summary>
        protected AProcessedMessage processEd506Message(GateMessage sourceGateMessage)
        {
            if (IsFileRegistrar && !File.Exists(sourceGateMessage.FullFilename))
            {
                return null;
            }

            if (IsFileRegistrar && (File.GetAttributes(sourceGateMessage.FullFilename) & FileAttributes.ReadOnly) ==
                FileAttributes.ReadOnly)
            {
                printLogFileName(LogMsgTypes.LogWarning, sourceGateMessage.Filename,
                                 string.Format(Resource.gateLogReadOnlyFileIsIgnoredWarning,
                                               sourceGateMessage.Filename));
                return null;
            }

            // The size limit for ED506 attachments is checked before the name, and the error text
            // quotes Ed506MaxSize.
            if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED_506, sourceGateMessage.InputStream.Length))
            {
                throw new GateSaxException(string.Format(Resource.gateIncorrectFileSize, sourceGateMessage.Filename,
                                                         sourceGateMessage.InputStream.Length,
                                                         beltatraCfg.Ufebs.Ed506MaxSize));
            }

            // Получили имя файла. Проверили его на корректность
            string[] strFilenameParts =
                Path.GetFileNameWithoutExtension(sourceGateMessage.FullFilename).Split('#');

            // ValidateNameISOFile rewrites parts 0 and 2 in place. Later reads of strFilenameParts
            // therefore see the converted date and the upper-cased sender BIC.
            string errorMsg = ValidateNameISOFile(strFilenameParts);

            // Runs even when the name check has already failed, so its text is appended to any
            // earlier errors.
            if (Path.GetExtension(sourceGateMessage.Filename).ToLower() !=
                ".xml") // Должен быть только xml
            {
                errorMsg = errorMsg + Resource.gateIsoFileExtension + "; ";
            }

            // The client and BIC lookups run only when name and extension both passed, because
            // indexes 2 and 3 exist only for a five-part name. Both lookups are tried, so both
            // failures can appear in one message.
            ServiceOfficeClientInfo clientInfo = null;
            ItemInfo574 bicInfo = null;
            // Определяем наличие банков с такими SWIFT кодами
            if (string.IsNullOrEmpty(errorMsg))
            {
                // Определяем - есть ли УФЭБС-центры с такими SWIFT-кодами
                clientInfo = beltatraCfg.ServiceOfficeClients.GetClientInfoBySwiftBic(strFilenameParts[2]);
                if (clientInfo is null)
                {
                    errorMsg = errorMsg + Resource.gateIsoUcSenderFind + "; ";
                }

                bicInfo = ServiceOfficeSwiftBic.Instance.find(strFilenameParts[3]);
                if (bicInfo is null)
                {
                    errorMsg = errorMsg + Resource.gateIsoUcRecipientFind + "; ";
                }
            }

            // Example: a name split into four parts gives the separators error, plus the extension
            // error if it is not .xml. No lookup is done, and this throw reports both errors.
            if (!string.IsNullOrEmpty(errorMsg))
            {
                throw new GateSaxException(string.Format(Resource.gateIsoFileError, sourceGateMessage.Filename,
                                                         errorMsg));
            }

            // Парсинг iso-файла
            IsoDocument isoDoc = IsoDocument.Parse(_isoAttributesParser, sourceGateMessage.InputStream);

            // Создали объект ED506
            ED506 ed506 = new ED506
                          {
                              EDDate = strFilenameParts[0],
                              EDAuthor = clientInfo?.UIC ?? string.Empty,
                              ActualReceiver = bicInfo?.UIS ?? string.Empty,
                              EDNo = strFilenameParts[4],
                              ReceiverSWIFTBIC = strFilenameParts[3],
                              SenderSWIFTBIC = strFilenameParts[2],
                          };

            // Reaching this point means both lookups succeeded, so the null fallbacks above never
            // apply. Each ED506 carries exactly one container, which makes ISOContainerQuantity
            // "1".
            ed506.ISOContainer.Clear(); // Очистили список контейнеров
            IsoContainer isoContainer = new IsoContainer(isoDoc.terminalSessionNum, isoDoc.formatType, isoDoc.docISO); // Добавили контейнер
            ed506.ISOContainer.Add(isoContainer);
            ed506.ISOContainerQuantity = ed506.ISOContainer.Count.ToString();

            // The serialized ED506 bytes become the signature envelope. The processing file name
            // is "{EDAuthor}_{EDDate}_{EDNo}.506", built from the converted date.
            MemoryStream ms = new MemoryStream();
            EDSerializer edSerializer = new EDSerializer();
            edSerializer.Serialize(ms, ed506);
            MessageProcessingData procMessage =
                new MessageProcessingData(string.Format("{0}_{1}_{2}.506", ed506.EDAuthor, ed506.EDDate, ed506.EDNo),
                                          new DocInfo(ed506),
                                          DocSource.InternalProgramModule, clientInfo.WorkplaceNumber)
                {
                    SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray())
                };

            printLogFileName(LogMsgTypes.LogInfo, sourceGateMessage.FullFilename,
                             string.Format(Resource.CreateSigEnvelope, sourceGateMessage.FullFilename));
            return new Ed506GateProcessedMessage(sourceGateMessage.GateName, procMessage);
        }


        /// <summary>
        /// Проверка имени файла (вложения в ED506) на корректность
        /// </summary>
        /// <param name="arrSt">Параметры имени файла вложения</param>
        /// <returns>Сообщение об ошибках</returns>
        private string ValidateNameISOFile(string[] arrSt)
        {
            // errorMsg starts as null, and each failing check appends its text plus "; ". A null
            // return means every check passed, which the caller tests with IsNullOrEmpty.
            string errorMsg = null;
            // Returns early because the checks below index parts 0 to 4.
            if (arrSt.Length != 5) // Параметры имени iso-файла
            {
                return Resource.gateIsoFileNameSeparators + "; ";
            }

            if (!DateTime.TryParseExact(s: arrSt[0], format: "yyyyMMdd",
                                        provider: CultureInfo.InvariantCulture, style: DateTimeStyles.None,
                                        result: out DateTime date))
            {
                errorMsg = errorMsg + string.Format(Resource.gateIsoDateFormat, arrSt[0]) +
                           "; ";
            }
            else
            {
                // The parsed yyyyMMdd date is replaced by its GOST string, which becomes EDDate.
                arrSt[0] = date.ToGostDateString();
            }

            // The type part must be exactly 15 characters long.
            if (arrSt[1].Length != 15) // Размер поля ТИП (EDType)
            {
                errorMsg = errorMsg + Resource.gateIsoType + "; ";
            }

            // Sender and receiver must each be 8 to 11 characters long. Only the sender is
            // upper-cased, and only when its length is valid.
            if (arrSt[2].Length < 8 ||
                arrSt[2].Length > 11)
            {
                errorMsg = errorMsg + Resource.gateIsoUcSenderlength + "; ";
            }
            else
            {
                arrSt[2] = arrSt[2].ToUpper(); // В верхний регистр. На всякий случай
            }

            if (arrSt[3].Length < 8 ||
                arrSt[3].Length > 11)
            {
                errorMsg = errorMsg + Resource.gateIsoUcRecipientlength + "; ";
            }

            // The number must lie within the ED506 range given by EdNoRange.
            if (Convert.ToInt64(arrSt[4]) < EdNoRange.GetMin(SequenceType.ED506) ||
                Convert.ToInt64(arrSt[4]) > EdNoRange.GetMax(SequenceType.ED506))
            {
                errorMsg = errorMsg + Resource.gateIsoMessageNumber + "; ";
            }

            return errorMsg;
        }


        /// <summary>
        /// Returns false when the source cannot be opened. Otherwise it returns whatever
        /// processGateMessage returns for building the ED506. Errors then move the message to error
        /// storage.
        /// </summary>
        private bool processEd506(QueueItem item)
        {
            return doProcessingStateArea(() =>
            {
                if (!openMessageSource(item.Message))
                {
                    return false;
                }
                item.Message.MoveToErrorStgIfError = true;
                enter(item.Message);
                return processGateMessage(item.Message, () =>
                {
                    item.ProcessedMessage = this.processEd506Message(item.Message);
                });
            });
        }

#region Nested: Ed506QueueProcessor

        /// <summary>
        /// Обработчик очереди файлов
        /// </summary>
        protected class Ed506QueueProcessor : AQueueProcessor
        {
            /// <summary>
            /// The gate whose processEd506 and processor fields drive each item.
            /// </summary>
            private readonly GateEd506So _gate;
            private readonly ConcurrentQueue<QueueItem> _queue;

#region Constructors

            public Ed506QueueProcessor(GateEd506So gate, ConcurrentQueue<QueueItem> queue, AdaptiveDelay delay)
                : base(delay)
            {
                _gate = gate;
                _queue = queue;
            }

#endregion Constructors


            /// <summary>
            /// Returns true when at least one item was handled, and sets error when any handled
            /// item failed. The queue is read only in this call.
            /// </summary>
            protected override bool processIteration(out bool error)
            {
                error = false;

                try
                {
                    // An empty queue counts as no work, and no error is reported.
                    if (_queue.Count == 0)
                    {
                        return false;
                    }

                    bool hadError = false;
                    bool processed = false; // Была ли обработка (если не было обработки, делаем задержку потока)
                    // Enumerating a ConcurrentQueue gives a snapshot, so items added meanwhile
                    // wait for the next iteration. No item is dequeued here.
                    Parallel.ForEach(_queue, (item, state) =>
                    {
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            // Break does not return, so the current item is still processed after
                            // it.
                            state.Break();
                        }

                        // Skips items that already belong to the saver or the remover.
                        if (item.CurrentProcessor != this)
                        {
                            return;
                        }

                        try
                        {
                            // Items that fail keep this processor and are tried again on a later
                            // iteration.
                            if (_gate.processEd506(item))
                            {
                                item.CurrentProcessor = _gate._storeQueueProcessor; // Передаем обработку в следующий обработчик
                            }
                            else
                            {
                                hadError = true;
                            }
                        }
                        catch (FileNotFoundException e) // Случается, когда входной файл удален другой программой (антивирус и пр)
                        {
                            // A missing input file sends the item to the remover instead of
                            // retrying it.
                            item.CurrentProcessor = _gate._removeItemQueueProcessor; // Передаем обработку в обработчик удаления элементов
                            hadError = true;
                            logException(_gate.GateName, e);
                        }

                        // Counts failed items too, so error and processed can both be true.
                        processed = true;
                    });

                    error = hadError;
                    return processed;
                }
                catch (Exception e)
                {
                    // Any exception outside the per-item handling is logged and ends the iteration
                    // as failed with no work done.
                    logException(_gate.GateName, e);
                    error = true;
                    return false;
                }
            }
        }

#endregion Nested: Ed506QueueProcessor
    }
}
