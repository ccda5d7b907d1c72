/*
 * Picks up ISO 20022 files from the configured incoming directory, wraps each one in an ED506
 * message and saves it to the gate's input storage. Registered files become QueueItem entries in
 * one shared concurrent queue, and each entry's NextProcessor field routes it. Ed506QueueProcessor
 * handles the entries that point at it, builds the processed message through processEd506 and
 * processEd506Message, and then points the entry at the QueueSaver. The ED506 header comes from
 * the file name, which has five '#'-separated parts; ValidateNameISOFile checks them before the
 * sender and receiver are looked up in configuration. In final mode, stored client messages are
 * also marked finished and raised as outgoing.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Tasks;
using beltatra.Cfg;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using ConfigMappers = beltatra.Cfg.ConfigMappers;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Stg;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Tools.Extensions;
using obveza.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Gate.SAX.ServiceOffice
{
    #region Шлюз Файл сообщения СВИФТ-MX 506 (EDMessage)

    /// <summary>
    /// Шлюз Файл сообщения СВИФТ-MX 506 (EDMessage)
    /// </summary>
    internal class GateEd506 : FileRegistratorGate
    {
        #region Константы

        /// <summary>
        /// Parser handed to IsoDocument.parseFromFile for every incoming file; it is static, so one
        /// instance serves all gate objects and all parallel iterations.
        /// </summary>
        private static readonly Iso20022AttributesParser _isoAttributesParser = new Ed506IsoAttributesParser();
        
        #endregion
        
        #region Поля
        
        /// <summary>
        /// Both processors receive this same queue. Which processor acts on an item is decided by
        /// the item's NextProcessor field, not by separate queues.
        /// </summary>
        protected readonly ConcurrentQueue<QueueItem> _queue = new ConcurrentQueue<QueueItem>();
        
        /// <summary>
        /// First stage for every registered item.
        /// </summary>
        private readonly AQueueProcessor _makeKaQueueProcessor;

        /// <summary>
        /// Stage an item is switched to after successful processing; Ed506QueueProcessor reads it
        /// through the gate instance.
        /// </summary>
        private readonly AQueueProcessor _storeQueueProcessor;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public GateEd506()
            : base(Resource.serviceOfficeSwiftMxNameEd506, GateComponentType.gctServiceOfficeEd506)
        {
            // The input directory is read from configuration once, at construction, and initialize
            // and IsStartEnabled report on this value.
            incDir = ConfigMappers.beltatraCfg.ServiceOffice.SwiftMx506In;

            _fileRegistrator = new TFileQueue(registerFile);

            // The processing stage polls with AdaptiveDelay(100, 5) and the saving stage with
            // AdaptiveDelay(50, 4). Both get the same _queue, so items move between stages only by
            // changing NextProcessor.
            _makeKaQueueProcessor = new Ed506QueueProcessor(
                this, 
                _queue,
                new AdaptiveDelay(100, 5));
            
            _storeQueueProcessor = new QueueSaver<QueueItem>(
                this, 
                _queue, 
                new AdaptiveDelay(50, 4));

            // Array order follows the pipeline: processing first, then storing.
            QueueProcessors = new[] { _makeKaQueueProcessor, _storeQueueProcessor };
        }
        
        protected override void registerMessage(GateMessage message)
        {
            // Every new item starts at the processing stage.
            _queue.Enqueue(new QueueItem(message, _makeKaQueueProcessor));
        }
        
        public override bool initialize()
        {
            // Only logs the directory and whether the gate is switched on; nothing is checked
            // here, so initialization always succeeds and the real start conditions live in
            // IsStartEnabled.
            printLog(LogMsgTypes.logInfo, Resource.gateInputDir + incDir + (ConfigMappers.beltatraCfg.ServiceOffice.SwiftMx506Enabled ? Resource.gateDirectoryEnabled : Resource.gateDirectoryDisabled));
            
            return true;
        }
        
        public override bool IsStartEnabled()
        {
            // Starts only in service or final work mode, only when the ED506 switch is on, and
            // only when the input directory exists; a missing directory is the one case that logs
            // an error.
            if (ConfigMappers.beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.gwmService
                && ConfigMappers.beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.gwmFinal)
            {
                return false;
            }

            if (ConfigMappers.beltatraCfg.ServiceOffice.SwiftMx506Enabled)
            {
                if (Directory.Exists(incDir))
                    return true;

                printLog(LogMsgTypes.logError, Resource.gateDirectoryUnaviable + incDir);
                
                return false;
            }

            return false;
        }
        
        protected override void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message)
        {
            // Saves first and clears the sources only afterwards, so the source is not cleared if
            // Save throws.
            processedMessage.Save(BeltatraStg.GateStorages.Input);
            message.ClearSources(true);

            // This follow-up is keyed to the Mode setting, not the BeltatraWorkMode checked at
            // start. Only client processed messages get DS_END and are raised as outgoing.
            if (ConfigMappers.beltatraCfg.Mode == WorkMode.wmFinal && processedMessage is AClientProcessedMessage clientProcessedMessage)
            {
                clientProcessedMessage.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.DS_END);
                InvokeOnOutMessage(clientProcessedMessage.ProcessingData);
            }
        }
        
        protected override void performFatalError(string errorMessage)
        {
            // The error text is not used; any fatal error just calls done().
            done();
        }

        protected AProcessedMessage processEd506Message(GateMessage sourceGateMessage)
        {
            // Returning null means nothing is built: the file is missing, or it is read-only and
            // is left in place with a warning.
            if (!File.Exists(((StoredSourceMessage)sourceGateMessage).FullFilename))
            {
                return null;
            }

            if ((File.GetAttributes(((StoredSourceMessage)sourceGateMessage).FullFilename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                printLogFileName(LogMsgTypes.logWarning, sourceGateMessage.Filename, string.Format(Resource.gateLogReadOnlyFileIsIgnoredWarning, sourceGateMessage.Filename));
                return null;
            }

            // An oversized file is rejected by an exception thrown out of the lambda that
            // processEd506 passes to processGateMessage; the text reports the Ed506MaxSize setting
            // as the limit.
            if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.dtISOMessage, sourceGateMessage.InputStream.Length))
            {
                throw new GateSaxException(string.Format(Resource.gateIncorrectFileSize, sourceGateMessage.Filename, sourceGateMessage.InputStream.Length, ConfigMappers.beltatraCfg.Ufebs.Ed506MaxSize));                
            }
            
            // The part array is shared with ValidateNameISOFile, which rewrites the date and
            // sender entries in place. The ED506 fields below read these rewritten values.
            string[] arrayNameWithoutExtension = Path.GetFileNameWithoutExtension(((StoredSourceMessage)sourceGateMessage).FullFilename).Split('#');
            string message = ValidateNameISOFile(arrayNameWithoutExtension);
            
            // The extension check ignores case and appends to the same error text as the name
            // checks, so every problem is reported in one exception.
            if (Path.GetExtension(sourceGateMessage.Filename).ToLower() != ".xml")
            {
                message += Resource.gateIsoFileExtension + "; ";
            }

            ServiceOfficeClientInfo senderClientInfo = null;
            ItemInfo574 receiverClientInfo = null;
            
            // Lookups run only for a valid name, which also guarantees five parts before indexes 2
            // and 3 are read.
            if (string.IsNullOrEmpty(message))
            {
                /// на этапе парсинга проверяем наличие sender и receiver в банк
                senderClientInfo = ConfigMappers.beltatraCfg.ServiceOfficeClients.GetClientInfoBySwiftBic(arrayNameWithoutExtension[2]);

                if (senderClientInfo == null)
                    message += Resource.gateIsoUcSenderFind + "; ";

                receiverClientInfo = ServiceOfficeSwiftBic.Instance.find(arrayNameWithoutExtension[3]);

                if (receiverClientInfo == null)
                    message += Resource.gateIsoUcRecipientFind + "; ";
            }

            // Any accumulated error, whether from the name, the extension or the lookups, becomes
            // one GateSaxException listing them all.
            if (!string.IsNullOrEmpty(message))
            {
                throw new GateSaxException(string.Format(Resource.gateIsoFileError, sourceGateMessage.Filename, message));
            }

            beltatra.Common.Tools.IsoDocument doc = IsoDocument.parseFromFile(((StoredSourceMessage)sourceGateMessage).FullFilename, _isoAttributesParser);
            // Header fields come from the name parts: part 0 as converted by the validator, part 2
            // uppercased, part 3 as given and part 4 as the number. The author and actual receiver
            // come from the two lookups.
            ED506 ed506 = new ED506
            {
                EDDate = arrayNameWithoutExtension[0],
                EDAuthor = senderClientInfo?.UIC ?? string.Empty,
                ActualReceiver = receiverClientInfo?.UIS ?? string.Empty,
                EDNo = arrayNameWithoutExtension[4],
                ReceiverSWIFTBIC = arrayNameWithoutExtension[3],
                SenderSWIFTBIC = arrayNameWithoutExtension[2], 
            };
            
            // Exactly one container is kept, so ISOContainerQuantity is always "1".
            ed506.ISOContainer.Clear();
            IsoContainer isoContainer = new IsoContainer(doc.terminalSessionNum, doc.formatType, doc.docISO);
            ed506.ISOContainer.Add(isoContainer);
            ed506.ISOContainerQuantity = ed506.ISOContainer.Count.ToString();
            
            using (MemoryStream ms = new MemoryStream())
            {
                // The serialized ED506 bytes are what the signature envelope is made from.
                new EDSerializer().Serialize(ms, ed506);
                // Reaching this point means the sender lookup succeeded, so senderClientInfo is
                // not null here. The processing name has the form author_date_number.506.
                MessageProcessingData processingData = new MessageProcessingData(
                    $"{ed506.EDAuthor}_{ed506.EDDate}_{ed506.EDNo}.506", 
                    new DocInfo(ed506), 
                    DocSource.dsFile,
                    senderClientInfo.WorkplaceNumber);
                
                processingData.SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray());
                printLogFileName(LogMsgTypes.logInfoEvent, ((StoredSourceMessage)sourceGateMessage).FullFilename, string.Format(Resource.CreateSigEnvelope, ((StoredSourceMessage)sourceGateMessage).FullFilename));
                
                return new Ed506GateProcessedMessage(sourceGateMessage.GateName, processingData);
            }
        }

        /// <summary>
        /// Метод производит проверку наименования ED506 файла
        /// </summary>
        /// <param name="arrSt">наименование 506 файла поделенное на массив строк</param>
        private string ValidateNameISOFile(string[] arrSt)
        {
            // Starts as null and stays null when every check passes; processEd506Message treats
            // that as no error through string.IsNullOrEmpty.
            string strMessage = null;

            // A wrong part count returns at once, because every later check indexes parts 0 to 4.
            if (arrSt.Length != 5)
            {
                return Resource.gateIsoFileNameSeparators + "; ";
            }
            
            // The date must match yyyyMMdd exactly under the invariant culture. When it does, part
            // 0 is replaced by its ToGostDateString form, which becomes EDDate.
            if (!DateTime.TryParseExact(arrSt[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dtn))
            {
                strMessage += string.Format(Resource.gateIsoDateFormat, arrSt[0]) + "; ";
            }
            else
            {
                arrSt[0] = dtn.ToGostDateString();
            }

            // Only the length of part 1 is checked; its content is not used elsewhere in this
            // class.
            if (arrSt[1].Length != 15)
            {
                strMessage += Resource.gateIsoType + "; ";
            }

            // BIC lengths must be 8 to 11 inclusive, so 8 or 11 characters pass and 7 or 12 fail.
            // Only the sender is uppercased; the receiver keeps its case for the lookup and for
            // ReceiverSWIFTBIC.
            if (arrSt[2].Length < 8 || arrSt[2].Length > 11)
            {
                strMessage += Resource.gateIsoUcSenderlength + "; ";
            }
            else
            {
                arrSt[2] = arrSt[2].ToUpper();
            }

            if (arrSt[3].Length < 8 || arrSt[3].Length > 11)
            {
                strMessage += Resource.gateIsoUcRecipientlength + "; ";
            }

            // The message number must lie in the inclusive range that EdNoRange gives for
            // SequenceType.RepoSwiftmtInp.
            if (Convert.ToInt64(arrSt[4]) < EdNoRange.GetMin(SequenceType.RepoSwiftmtInp) ||
                Convert.ToInt64(arrSt[4]) > EdNoRange.GetMax(SequenceType.RepoSwiftmtInp))
            {
                strMessage += Resource.gateIsoMessageNumber + "; ";
            }
            return strMessage;
        }
        
        private bool processEd506(QueueItem item)
        {
            // Returns false when the source cannot be opened. Otherwise it returns the result of
            // processGateMessage, and the built message is left in item.ProcessedMessage.
            return doProcessingStateArea(() =>
            {
                if (!openMessageSource((StoredSourceMessage) item.Message))
                    return false;

                item.Message.MoveToErrorStgIfError = true;
                enter(item.Message);
                return processGateMessage(item.Message,
                    () => { item.ProcessedMessage = processEd506Message(item.Message); });
            });
        }
        
        /// <summary>
        /// Handles only those items in the shared queue whose NextProcessor is this instance; other
        /// items are skipped, not removed.
        /// </summary>
        protected class Ed506QueueProcessor : AQueueProcessor
        {
            private readonly GateEd506 _gate;
            private readonly ConcurrentQueue<QueueItem> _queue;
            
            public Ed506QueueProcessor(GateEd506 gate, ConcurrentQueue<QueueItem> queue, AdaptiveDelay delay)
                : base(delay)
            {
                _gate = gate;
                _queue = queue;
            }

            protected override bool processIteration(out bool error)
            {
                error = false;
                try
                {
                    // An empty queue reports no work and no error.
                    if (_queue.Count == 0)
                    {
                        return false;
                    }
                    
                    bool hadError = false;
                    bool processed = false;
                    // Items are handled in parallel over the queue's enumeration. hadError and
                    // processed are only ever set to true, so each ends true if any item set it.
                    Parallel.ForEach(_queue, (item, state) =>
                    {
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            // Break asks the loop to stop scheduling further items, but this body
                            // does not return, so the current item still goes through the check
                            // below.
                            state.Break();
                        }

                        if (item.NextProcessor == this)
                        {
                            if (_gate.processEd506(item))
                            {
                                // Success hands the item to the saving stage; on failure
                                // NextProcessor stays unchanged and the item remains targeted
                                // here.
                                item.NextProcessor = _gate._storeQueueProcessor;
                            }
                            else
                            {
                                hadError = true;
                            }

                            processed = true;
                        }
                    });
                    
                    // For example, three items for this stage with one failing give processed true
                    // and error true.
                    error = hadError;
                    
                    return processed;
                }
                catch (Exception e)
                {
                    // An exception escaping the loop is logged under the gate name and reported as
                    // an error with no work done.
                    logException(_gate.GateName, e);
                    error = true;
                    return false;
                }
            }
        }
    }
    #endregion
}
