/*
 * Turns SWIFT MX files from the configured incoming directory into ED514 messages and stores them
 * in the gate's input storage. The queue and both processing stages come from AGateEd514. This
 * class picks the directory, creates a SwiftMxGateMessage per file, and supplies makeSigEnvelope,
 * which calls process for each queued item. process checks the file, builds the ED514 header from
 * the '#'-separated name, matches it against the document header BICs, resolves sender and
 * receiver, checks for duplicates and signs the result. A duplicate registration taken in process
 * is released when processing fails or after storeMessage saves.
 */
using System;
using System.IO;
using System.Globalization;

using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Logs;

using cos.Ufebs;
using beltatra.Cfg;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using ConfigMappers = beltatra.Cfg.ConfigMappers;
using beltatra.Gate.SAX.Properties;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate.ProcessingData;
using beltatra.Stg;

namespace beltatra.Gate.SAX.ServiceOffice
{
    #region Шлюз SwiftMx ORF (ED514)
    /// <summary>
    /// Шлюз SwiftMx ORF (ED514)
    /// </summary>
    public class GateEd514 : AGateEd514
    {
        #region Поля

        /// <summary>
        /// Holds in-flight message keys between process and storeMessage, and only while
        /// Processing.UseDuplicateCheck is on; the storage lookup in process works alongside it.
        /// </summary>
        private readonly FileRegistratorGate.EdRefIdDuplicatesChecker _edRefIdDuplicatesChecker = new FileRegistratorGate.EdRefIdDuplicatesChecker();

        #endregion

        /// <summary>
        /// Конструктор.
        /// </summary>
        public GateEd514()
            : base(Resource.serviceOfficeSwiftMxNameEd514, GateComponentType.gctServiceOfficeEd514)
        {
            // The input directory is read once, at construction.
            incDir = ConfigMappers.beltatraCfg.ServiceOffice.SwiftMx514In;

            _fileRegistrator = new TFileQueue(registerFile);

            // Processors and queue come from the base class; the array order is processing first,
            // then storing.
            QueueProcessors = new[] { _makeKaQueueProcessor, _storeQueueProcessor };
            
        }
        
        protected override void registerMessage(GateMessage message)
        {
            // Every new item starts at the processing stage.
            _ed514Queue.Enqueue(new QueueItem(message, _makeKaQueueProcessor));
        }
        
        protected override GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
        {
            // process depends on this type, because it casts the message to SwiftMxGateMessage.
            return new SwiftMxGateMessage(GateName, queueFileInfo.FullName, true);
        }

        /// <summary>
        /// Метод проверяет условия запуска шлюза.
        /// </summary>
        /// <returns>Возвращает true, если выполняются все условия запуска, иначе false.</returns>
        public override bool IsStartEnabled()
        {
            // Same start rule as the ED506 gate: service or final work mode, the ED514 switch on,
            // and an existing input directory; only a missing directory is logged.
            if (ConfigMappers.beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.gwmService
                && ConfigMappers.beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.gwmFinal)
            {
                return false;
            }

            if (ConfigMappers.beltatraCfg.ServiceOffice.SwiftMx514Enabled)
            {
                if (Directory.Exists(incDir))
                {
                    return true;
                }
                printLog(LogMsgTypes.logError, Resource.gateDirectoryUnaviable + incDir);

                return false;
            }
            return false;
        }
        
        protected override bool makeSigEnvelope(QueueItem item)
        {
            return doProcessingStateArea(() =>
            {
                // Returns false without processing when the source cannot be opened; otherwise
                // processGateMessage decides the result and the output of process is kept in
                // item.ProcessedMessage.
                if (!openMessageSource((StoredSourceMessage) item.Message))
                    return false;

                item.Message.MoveToErrorStgIfError = true;
                enter(item.Message);
                return processGateMessage(item.Message, () =>
                {
                    item.ProcessedMessage = process(item.Message);
                });
            });
        }

        protected AProcessedMessage process(GateMessage sourceGateMessage)
        {
            // Null means nothing to do: the file is missing, or it is read-only and is skipped
            // with a warning.
            if (!File.Exists(((StoredSourceMessage) sourceGateMessage).FullFilename))
            {
                return null;
            }

            if ((File.GetAttributes(((StoredSourceMessage) sourceGateMessage).FullFilename) & FileAttributes.ReadOnly) ==
                FileAttributes.ReadOnly)
            {
                printLogFileName(LogMsgTypes.logWarning, sourceGateMessage.Filename,
                    string.Format(Resource.gateLogReadOnlyFileIsIgnoredWarning, sourceGateMessage.Filename));
                return null;
            }
            
            // The size limit uses the SWIFT MX ORF document type and reports SwiftMx.Size as the
            // limit.
            if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.dtSwiftMXORF, sourceGateMessage.InputStream.Length))
            {
                throw new GateSaxException(string.Format(
                    Resource.gateIncorrectFileSize,
                    sourceGateMessage.Filename,
                    sourceGateMessage.InputStream.Length,
                    ConfigMappers.beltatraCfg.SwiftMx.Size));
            }
            
            // Runs before createEd514, which indexes parts 0 to 3 without checking their count.
            ValidateSwiftMxFilename(sourceGateMessage.Filename);
            
            ED514 ed514 = createEd514(sourceGateMessage.Filename);

            SwiftMxGateMessage message = sourceGateMessage as SwiftMxGateMessage;
            // FileLength is set before the document is built from the message.
            message.FileLength = message.InputStream.Length;
            SwiftMxDocument document = createSwiftMxDocument(message);
            
            // fillEd514 uppercased both name BICs, and these comparisons are case-sensitive, so
            // the header values must match in upper case.
            if (ed514.SenderSWIFTBIC != document.SwiftMxHeader.BicFiSender)
            {
                throw new GateSaxException(string.Format(Resource.gateSenderSwiftMxBicNotMatched,
                    document.SwiftMxHeader.BicFiSender));
            }

            if (ed514.ReceiverSWIFTBIC != document.SwiftMxHeader.BicFiReceiver)
            {
                throw new GateSaxException(string.Format(
                    Resource.gateReceiverSwiftMxBicNotMatched,
                    document.SwiftMxHeader.BicFiReceiver));
            }

            // Ошибка возникает если нет Банка, который отправил файл.
            ServiceOfficeClientInfo serviceOfficeClientInfo = ConfigMappers.beltatraCfg.ServiceOfficeClients.GetClientInfoBySwiftBic(
                document.SwiftMxHeader.BicFiSender);
            
            if (serviceOfficeClientInfo == null)
            {
                throw new GateSaxException(Resource.gateIsoUcSenderFind);
            }

            // A null UIC gives an empty EDAuthor. It is set before the duplicate checks because
            // the storage lookup and the error text use it.
            string uic = serviceOfficeClientInfo.UIC;
            ed514.EDAuthor = uic ?? string.Empty;

            if (ConfigMappers.beltatraCfg.Processing.UseDuplicateCheck)
            {
                // When Register returns false the message is rejected. This throw happens before
                // the try, so the existing registration is left in place.
                if (!_edRefIdDuplicatesChecker.Register(ed514))
                {
                    throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : "
                        + ed514.EDAuthor + " " + ed514.EDDate + " " + ed514.EDNo);
                }
            }

            try
            {
                // Проверка на наличие дубликатов в БД
                if (ConfigMappers.beltatraCfg.Processing.UseDuplicateCheck && BeltatraStg.GateStorages.Input.ExistsEdRefId(ed514.EDAuthor, ed514.EDDate, ed514.EDNo))
                {
                    throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : "
                        + ed514.EDAuthor + " " + ed514.EDDate + " " + ed514.EDNo);
                }

                // Проверка на наличие банка, которому предназначен файл
                // Ошибка возникает если такого Банка нет.
                ServiceOfficeSwiftBic serviceOfficeBic = ServiceOfficeSwiftBic.Instance;

                string uis = getUisForSwitfBic(serviceOfficeBic, document.SwiftMxHeader.BicFiReceiver);
                // A receiver BIC with no UIS rejects the message.
                if (uis == null)
                    throw new GateSaxException(string.Format(Resource.gateSwiftReceiverSWIFTBICNotFoundException, document.SwiftMxHeader.BicFiReceiver));

                ed514.ActualReceiver = uis;

                SwiftMxContainer swiftMx = new SwiftMxContainer(
                    document.SwiftMxHeader.BizMsgIdr, 
                    document.SwiftMxHeader.MsgDefIdr,
                    document.Base64Document);
                
                ed514.SwiftMxContainer.Add(swiftMx);
                ed514.SWIFTContainerQuantity = ed514.SwiftMxContainer.Count.ToString();
                
                Ed514GateProcessedMessage result = new Ed514GateProcessedMessage(GateName, ed514,
                    serviceOfficeClientInfo.WorkplaceNumber);
                // Signing happens inside the try, so a signing failure also releases the
                // registration.
                result.MakeSigEnvelope();
                
                return result;
            }
            catch (Exception) when (ConfigMappers.beltatraCfg.Processing.UseDuplicateCheck)
            {
                _edRefIdDuplicatesChecker.Unregister(ed514);
                throw;
            }
        }

        /// <summary>
        /// Метод создает ED514 и заполняет поля заголовка.
        /// </summary>
        /// <param name="filenameWithExtension">Имя файла с расширением.</param>
        private ED514 createEd514(string filenameWithExtension)
        {
            // The extension is dropped before splitting on '#'.
            string[] arr = Path.GetFileNameWithoutExtension(filenameWithExtension).Split('#');
            return fillEd514(arr);
        }
        
        private ED514 fillEd514(string[] filenameParts)
        {
            ED514 result = new ED514();
            // The parse result is not checked: on failure dateTime keeps the default DateTime
            // value, and that value is formatted. A valid yyyyMMdd part is written in yyyy-MM-dd
            // form.
            DateTime.TryParseExact(filenameParts[0], "yyyyMMdd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateTime dateTime);
            result.EDDate = dateTime.ToString("yyyy-MM-dd");
            // Both BICs are uppercased here, and the header comparisons in process depend on it.
            result.SenderSWIFTBIC = filenameParts[1].ToUpper();
            result.ReceiverSWIFTBIC = filenameParts[2].ToUpper();
            result.EDNo = filenameParts[3];
            
            // IsNotice is set only when notifications are enabled; otherwise it keeps the ED514
            // default.
            if (ConfigMappers.beltatraCfg.SwiftMx.SendNotification)
            {
                result.IsNotice = "1";
            }
            
            return result;
        }
        
        protected override void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message)
        {
            // Null for a non-client message; then only saving and releasing happen.
            AClientProcessedMessage outputMessage = processedMessage as AClientProcessedMessage;

            try
            {
                processedMessage.Save(BeltatraStg.GateStorages.Input);
                message.ClearSources(true);
            }
            finally
            {
                // Runs whether Save succeeded or threw, releasing the key taken in process.
                if (ConfigMappers.beltatraCfg.Processing.UseDuplicateCheck)
                {
                    if (outputMessage?.ProcessingData?.EdRefId != null)
                    {
                        _edRefIdDuplicatesChecker.Unregister(outputMessage.ProcessingData.EdRefId);
                    }
                }
            }

            // Unlike the ED506 gate, this follow-up also requires a configured output directory
            // and a client message.
            if (ConfigMappers.beltatraCfg.Mode == WorkMode.wmFinal && !string.IsNullOrEmpty(outDir) && outputMessage != null)
            {
                outputMessage.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.DS_END);
                InvokeOnOutMessage(outputMessage.ProcessingData);
            }
        }
    }
    #endregion
}
