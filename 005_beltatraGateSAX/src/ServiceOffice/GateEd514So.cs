/*
 * Converts incoming SWIFT MX files into ED514 documents in service-office work mode. It reuses the
 * queue and the builder and saver processors from AGateEd514 and adds only the remover.
 * makeSigEnvelope opens each queued item and runs process, which checks the file, builds the ED514
 * from the name, matches it against the MX header, resolves the sender and receiver, and signs it.
 * With duplicate checking on, the document reference is registered in _edRefIdDuplicatesChecker
 * during process. It is released in StoreMessage after saving, or in process itself when a later
 * step throws.
 */
namespace beltatra.Gate.SAX.ServiceOffice
{
    using beltatra.Cfg;
    using beltatra.Gate.SAX.SwiftMxProcessing;
    using beltatra.Gate.SAX.Properties;
    using beltatra.Common;
    using obveza.Logs;
    using obveza.Ufebs;
    using cos.Ufebs;
    using System.Globalization;
    using System.IO;
    using beltatra.Cfg.ConfigMappers;
    using beltatra.Cfg.EnumTypes;
    using beltatra.Common.Tools;
    using beltatra.Gate.ProcessingData;
    using beltatra.Gate.QueueProcessing;
    using beltatra.Stg;
    using System;
    using obveza.Ufebs.Enums;
    using beltatra.Common.Tools.Helpers;

    /// <summary>Шлюз ЭД-514 для сервисного бюро</summary>
    public class GateEd514So : AGateEd514
    {
        /// <summary>Для контроля дублирования полученных ЭД</summary>
        private readonly EdRefIdDuplicatesChecker _edRefIdDuplicatesChecker = new EdRefIdDuplicatesChecker();

        /// <inheritdoc/>
        protected override bool IsGateEnabled => beltatraCfg.IsServiceOfficeWorkMode();


        /// <summary>Составной конструктор</summary>
        public GateEd514So(MessageRegistrar.IMessageRegistrarFactory registrarFactory)
            : base(
                Resource.serviceOfficeSwiftMxNameEd514,
                GateComponentType.GateEd514So,
                registrarFactory,
                beltatraCfg.ServiceOffice.SwiftMx514)
        {
            // Only the remover is created here; the builder, the saver and _ed514Queue come from
            // the base class.
            _removeItemQueueProcessor = new QueueItemRemover<QueueItem>(this.GateName, _ed514Queue, new AdaptiveDelay(50, 4));
            QueueProcessors = new AQueueProcessor[]
                {
                    _makeKaQueueProcessor,
                    _removeItemQueueProcessor,
                    _storeQueueProcessor,
                };
        }

        /// <summary>
        /// Blocks while more than 500 items are queued, polling every 100 ms, until cancellation is
        /// requested.
        /// </summary>
        protected override void registerMessage(GateMessage message)
        {
            // Тормоз на старт потока, если идет интенсивное поступление файлов в выходной каталог
            while (_ed514Queue.Count > 500 && !_cancellationTokenSource.IsCancellationRequested)
            {
                System.Threading.Thread.Sleep(100);
            }

            this._ed514Queue.Enqueue(new QueueItem(message, _makeKaQueueProcessor));
        }

        /// <summary>
        /// process casts the message to SwiftMxGateMessage, so every queued file must be wrapped in
        /// this type.
        /// </summary>
        protected override GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
        {
            return new SwiftMxGateMessage(GateName, queueFileInfo, true);
        }

        /// <summary>
        /// Returns false when the source cannot be opened; otherwise it returns the result of
        /// processGateMessage running process.
        /// </summary>
        protected override bool makeSigEnvelope(QueueItem item)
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
                    item.ProcessedMessage = process(item.Message);
                });
            });
        }

        /// <summary>Преобразует входящее сообщение SWIFT MX в ЭД514</summary>
        protected AProcessedMessage process(GateMessage sourceGateMessage)
        {
            #region Аналитика

            // A missing or read-only file yields null instead of an exception.
            if (IsFileRegistrar && !File.Exists(sourceGateMessage.FullFilename))
            {
                return null;
            }

            if (IsFileRegistrar && (File.GetAttributes(sourceGateMessage.FullFilename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                printLogFileName(LogMsgTypes.LogWarning, sourceGateMessage.Filename, string.Format(Resource.gateLogReadOnlyFileIsIgnoredWarning, sourceGateMessage.Filename));
                return null;
            }

            if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED_514, sourceGateMessage.InputStream.Length))
            {
                // The error text quotes SwiftMx.Size as the limit.
                throw new GateSaxException(string.Format(Resource.gateIncorrectFileSize, sourceGateMessage.Filename, sourceGateMessage.InputStream.Length, beltatraCfg.SwiftMx.Size));
            }

            // The name is validated before createEd514 splits it into parts.
            ValidateSwiftMxFilename(sourceGateMessage.Filename);

            var ed514 = createEd514(sourceGateMessage.Filename);
            var swiftMxGateMessage = sourceGateMessage as SwiftMxGateMessage;
            // FileLength is set from the stream length before the MX document is built from this
            // message.
            swiftMxGateMessage.FileLength = swiftMxGateMessage.InputStream.Length;
            var swiftMxDocument = createSwiftMxDocument(swiftMxGateMessage);

            // The BICs from the file name were upper-cased, and each one must equal the header
            // value exactly.
            if (ed514.SenderSWIFTBIC != swiftMxDocument.SwiftMxHeader.BicFiSender)
            {
                throw new GateSaxException(string.Format(Resource.gateSenderSwiftMxBicNotMatched, swiftMxDocument.SwiftMxHeader.BicFiSender));
            }
            if (ed514.ReceiverSWIFTBIC != swiftMxDocument.SwiftMxHeader.BicFiReceiver)
            {
                throw new GateSaxException(string.Format(Resource.gateReceiverSwiftMxBicNotMatched, swiftMxDocument.SwiftMxHeader.BicFiReceiver));
            }

            // The sender must belong to a known service-office client. Its UIC becomes EDAuthor,
            // and its workplace number goes to the processed message.
            var clientInfo = beltatraCfg.ServiceOfficeClients.GetClientInfoBySwiftBic(swiftMxDocument.SwiftMxHeader.BicFiSender);
            if (clientInfo is null)
            {
                throw new GateSaxException(Resource.gateIsoUcSenderFind);
            }
            string bankUin = clientInfo.UIC;
            ed514.EDAuthor = bankUin ?? String.Empty;

            // Проверка на дубль
            if (beltatraCfg.Processing.UseDuplicateCheck && !_edRefIdDuplicatesChecker.Register(ed514))
            {
                // Register fails when the reference is already held. This throw sits outside the
                // try, so the registration held by the other message stays in place.
                throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : " + ed514.EDAuthor + " " + ed514.EDDate + " " + ed514.EDNo);
            }

            try
            {
                // Also rejects references already saved, because the in-memory registration is
                // released once a message is stored.
                if (beltatraCfg.Processing.UseDuplicateCheck && BeltatraStg.GateStorages.Input.ExistsEdRefId(ed514.EDAuthor, ed514.EDDate, ed514.EDNo))
                {
                    throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : " + ed514.EDAuthor + " " + ed514.EDDate + " " + ed514.EDNo);
                }

            #endregion

                // Доп. проверка. Получатель SWIFT MX в документе должен быть зарегистрирован. Иначе не обрабатывается. И для какого УФЭБС он
                ServiceOfficeSwiftBic swiftBic = ServiceOfficeSwiftBic.Instance;
                // The receiver BIC must map to a UIS, which becomes ActualReceiver.
                var actualReceiver = getUisForSwitfBic(swiftBic, swiftMxDocument.SwiftMxHeader.BicFiReceiver);
                if (actualReceiver == null)
                {
                    throw new GateSaxException(string.Format(Resource.gateSwiftReceiverSWIFTBICNotFoundException, swiftMxDocument.SwiftMxHeader.BicFiReceiver));
                }

                ed514.ActualReceiver = actualReceiver;
                // One container holds the header identifiers and the Base64 document, so
                // SWIFTContainerQuantity becomes "1".
                SwiftMxContainer smxContainerFromFile = new SwiftMxContainer(swiftMxDocument.SwiftMxHeader.BizMsgIdr, swiftMxDocument.SwiftMxHeader.MsgDefIdr, swiftMxDocument.Base64Document);
                ed514.SwiftMxContainer.Add(smxContainerFromFile);
                ed514.SWIFTContainerQuantity = ed514.SwiftMxContainer.Count.ToString();


                var edMessage = new Ed514GateProcessedMessage(GateName, ed514, clientInfo.WorkplaceNumber);

                // Signs the finished ED514; every field must be set before this call.
                edMessage.MakeSigEnvelope();

                return edMessage;
            }
            catch (Exception) when (beltatraCfg.Processing.UseDuplicateCheck)
            {
                // Runs only with duplicate checking on. It releases the reference so that a later
                // attempt with the same file is not rejected as a duplicate.
                _edRefIdDuplicatesChecker.Unregister(ed514);
                throw;
            }
        }

        private ED514 createEd514(string filenameWithExtension)
        {
            string[] filenameParts = Path.GetFileNameWithoutExtension(filenameWithExtension).Split('#');

            return fillEd514(filenameParts);
        }

        /// <summary>
        /// The name parts are date#sender#receiver#number. The yyyyMMdd date becomes yyyy-MM-dd,
        /// and both BICs are upper-cased for the comparison with the header.
        /// </summary>
        private ED514 fillEd514(string[] filenameParts)
        {
            var ed514 = new ED514();

            // Разбор по параметрам
            DateTime.TryParseExact(filenameParts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt);
            ed514.EDDate = dt.ToString("yyyy-MM-dd");
            ed514.SenderSWIFTBIC = filenameParts[1].ToUpper();
            ed514.ReceiverSWIFTBIC = filenameParts[2].ToUpper();
            ed514.EDNo = filenameParts[3];
            // IsNotice is set to "1" only when SwiftMx.SendNotification is on; otherwise it is
            // left unset.
            if (beltatraCfg.SwiftMx.SendNotification)
            {
                ed514.IsNotice = "1";
            }

            return ed514;
        }

        /// <summary>
        /// The cast yields null for processed messages that are not client messages, and the
        /// finally block and the out step both allow for that.
        /// </summary>
        protected override void StoreMessage(RegistratorQueueItem queueItem)
        {
            var edMessage = queueItem.ProcessedMessage as AClientProcessedMessage;

            try
            {
                // Запись в хранилище
                queueItem.ProcessedMessage.Save(BeltatraStg.GateStorages.Input);

                // Очистка источников сообщения после обработки
                queueItem.SourceMessage.ClearSources(true);

                // Удаление входного файла из папки "ForSA/In"
                Remove(queueItem.SourceMessage);
            }
            finally
            {
                // Releases the reference even when saving fails. After a successful save, the
                // storage check in process catches repeats.
                if (beltatraCfg.Processing.UseDuplicateCheck)
                {
                    if (edMessage?.ProcessingData?.EdRefId != null)
                    {
                        _edRefIdDuplicatesChecker.Unregister(edMessage.ProcessingData.EdRefId);
                    }
                }
            }

            // Печать сообщения в папку ForCB.Out и меняем статус
            if (beltatraCfg.Mode == WorkMode.ServiceOfficeChain && !string.IsNullOrEmpty(_outPath) && edMessage != null)
            {
                // Requires a configured _outPath in addition to chain mode.
                edMessage.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.ServiceOfficeCbOut);
                InvokeOnOutMessage(edMessage.ProcessingData);
            }
        }
    }
}
