/*
 * Turns each incoming own-format ED501 file into a signed message in gate input storage, using a
 * shared concurrent queue of items. Each item carries a CurrentProcessor field. A processor
 * handles only the items pointing at itself and then points them at the next stage. The
 * preprocessor parses the file name into an ED501 and hands the item to the envelope-building
 * processor. That processor validates the document, serializes it and wraps it in a signature
 * envelope, then hands the item to the saver; a missing file routes the item to the remover
 * instead. Duplicate detection combines an in-memory EdRefId registry with a lookup in input
 * storage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using obveza.Logs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Serialization;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Cfg.SectionMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate;
using beltatra.Gate.Extensions;
using beltatra.Gate.MessageRegistrar;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.QueueProcessing;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

namespace beltatra.Gate.SAX.OwnFormatsProcessing
{
    public abstract class AGateEd501 : FileRegistratorGate
    {
       
        protected AGateEd501(string name, GateComponentType componentType, IMessageRegistrarFactory registrarFactory,
            CasTransportMapper casTransport, ICasInputChannelParameters gateParameters)
            : base(name, componentType, registrarFactory, casTransport, gateParameters)
        {
            // Forwarding in StoreMessage only happens when this path is non-empty, so the path
            // must be set before any message is stored.
            _outPath = Helpers.Directories.Exchange.Snd;

            // All three processors share the same _queue; the stage an item is at is decided only
            // by its CurrentProcessor, not by separate queues.
            _makeKaQueueProcessor = new OwnFormatProcessor(this, _queue, new AdaptiveDelay(100, 5));
            _storeQueueProcessor = new QueueSaver<Ed501QueueItem>(this, _queue, new AdaptiveDelay(50, 4));
            _removeItemQueueProcessor = new QueueItemRemover<Ed501QueueItem>(GateName, _queue, new AdaptiveDelay(50, 4));
        }

        protected const string FILE_EXTENSION = ".ED501";
        protected readonly AQueueProcessor _makeKaQueueProcessor;
        protected readonly AQueueProcessor _storeQueueProcessor;
        protected readonly AQueueProcessor _removeItemQueueProcessor;
        /// <summary>
        /// Items stay in this queue across all stages, so every processor sees every item and skips
        /// those not assigned to it.
        /// </summary>
        protected readonly ConcurrentQueue<Ed501QueueItem> _queue = new ConcurrentQueue<Ed501QueueItem>();
        /// <summary>
        /// Holds the EdRefIds that are currently in flight. A key is held from registration in
        /// processOwnFormatMessage until StoreMessage, or a failure, unregisters it.
        /// </summary>
        private readonly EdRefIdDuplicatesChecker _edRefIdDuplicatesChecker = new EdRefIdDuplicatesChecker();

        /// <summary>
        /// Yields one resource message per failed rule instead of throwing, so an empty sequence
        /// means the ED501 passed; the checks run lazily as the caller enumerates. For example,
        /// EDNo "abc" fails long.TryParse and yields gateIsoMessageNumber. A numeric EDNo outside
        /// the Own sequence range yields the same message.
        /// </summary>
        protected IEnumerable<string> CheckEd501(ED501 ed501)
        {
            if (string.IsNullOrEmpty(ed501.EDAuthor))
            {
                yield return Resource.gateIsoUcSenderFind;
            }

            if (string.IsNullOrEmpty(ed501.ActualReceiver))
            {
                yield return Resource.gateIsoUcRecipientFind;
            }

            long edNoInt;
            if (!long.TryParse(ed501.EDNo, out edNoInt) || edNoInt < EdNoRange.GetMin(SequenceType.Own) || edNoInt > EdNoRange.GetMax(SequenceType.Own))
            {
                yield return Resource.gateIsoMessageNumber;
            }
        }

        /// <summary>
        /// Implemented by the concrete gate. A true result makes processQueueItem move the item on
        /// to the store stage.
        /// </summary>
        internal abstract bool processOwnFormat(Ed501QueueItem item);

        /// <summary>
        /// Logs the input, output and size-check settings and never fails; the configured size
        /// limit is printed only when size checking is on.
        /// </summary>
        public override bool initialize()
        {
            PrintInputSourceParameters();
            PrintOutResourceParameters();

            printLog(LogMsgTypes.Info, Resource.gateMaxSize
                + (beltatraCfg.Own.SizeCheck ? Resource.gateDoCheck : Resource.gateDoNotCheck));

            if (beltatraCfg.Own.SizeCheck)
            {
                printLog(LogMsgTypes.Info, Resource.gateMaxSize + beltatraCfg.Own.Size);
            }

            return true;
        }

        /// <summary>
        /// Saves the built message to input storage, then clears and removes the source file.
        /// </summary>
        protected override void StoreMessage(RegistratorQueueItem queueItem)
        {
            var processedMessage = queueItem.ProcessedMessage as AClientProcessedMessage;

            try
            {
                queueItem.ProcessedMessage.Save(BeltatraStg.GateStorages.Input);
                queueItem.SourceMessage.ClearSources(true);
                Remove(queueItem.SourceMessage);
            }
            finally
            {
                if (beltatraCfg.Processing.UseDuplicateCheck)
                {
                    if (processedMessage?.ProcessingData?.EdRefId != null)
                    {
                        _edRefIdDuplicatesChecker.Unregister(processedMessage.ProcessingData.EdRefId);
                    }
                }
            }

            // The out-message event is raised only in separate payment mode, with an output path
            // set and a processed message of the client type. The stored record is first marked
            // GateControlOk.
            if (beltatraCfg.Mode == WorkMode.SeparatePaymentMode && !string.IsNullOrEmpty(_outPath) && (processedMessage != null))
            {
                processedMessage.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.GateControlOk);
                InvokeOnOutMessage(processedMessage.ProcessingData);
            }
        }

        /// <summary>
        /// Routes the item by outcome. Success sends it to the store processor;
        /// FileNotFoundException sends it to the remover and is logged. Any other false result
        /// leaves CurrentProcessor unchanged, so this stage picks the item up again on a later
        /// iteration.
        /// </summary>
        internal bool processQueueItem(Ed501QueueItem item)
        {
            try
            {
                if (processOwnFormat(item))
                {
                    item.CurrentProcessor = _storeQueueProcessor;
                    return true;
                }
            }
            catch (FileNotFoundException e)
            {
                item.CurrentProcessor = _removeItemQueueProcessor;

                printLog(LogMsgTypes.Error, e.Message);
                printLog(LogMsgTypes.Trace, e.ToString());
            }

            return false;
        }
        /// <summary>
        /// Registration in the in-memory checker comes first, so two parallel items with the same
        /// author, date and number cannot both get past this point. The second one throws here.
        /// </summary>
        protected AProcessedMessage processOwnFormatMessage(GateMessage sourceGateMessage, string ed501Filename, ED501 ed501, string workplaceNumber)
        {
            if (beltatraCfg.Processing.UseDuplicateCheck)
            {
                if (!_edRefIdDuplicatesChecker.Register(ed501))
                {
                    throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : " + ed501.EDAuthor + " " + ed501.EDDate + " " + ed501.EDNo);
                }
            }

            // From here on, any exception unregisters the key when duplicate checking is on, so
            // only a successfully built message keeps its EdRefId registered until StoreMessage.
            try
            {
                if (beltatraCfg.Processing.UseDuplicateCheck)
                {
                    // This storage lookup catches documents saved earlier, which the in-memory
                    // registry no longer holds once StoreMessage has unregistered them.
                    if (BeltatraStg.GateStorages.Input.ExistsEdRefId(ed501.EDAuthor, ed501.EDDate, ed501.EDNo))
                    {
                        throw new GateSaxException(Resource.gateDuplicateCheckFailedException + " : " + ed501.EDAuthor + " " + ed501.EDDate + " " + ed501.EDNo);
                    }
                }

                // The source file's stream becomes the proprietary document, and its file name is
                // stored as the attachment: encoded with code page 1251, then Base64.
                ed501.ProprietoryDocumentStream = ((ASourceGateMessage) sourceGateMessage).InputStream;
                ed501.ProprietoryAttachment = Convert.ToBase64String(
                    Encoding.GetEncoding(Encoding.GetEncoding(1251).CodePage)
                        .GetBytes(((ASourceGateMessage) sourceGateMessage).Filename));

                long actualSize;
                // The size check runs after the attachment fields are filled in, because it
                // measures what was just attached; the failure message shows the actual size and
                // the configured limit.
                if (!AttachmentHelper.IsAttachmentsSizeCorrect(ed501, out actualSize))
                {
                    throw new GateSaxException(string.Format(Resource.gateIncorrectFileSize,
                        ((ASourceGateMessage) sourceGateMessage).Filename, actualSize, beltatraCfg.Own.Size));
                }

                // Logical control can throw, and that also triggers the unregister in the catch
                // below.
                doLogicalControl(ed501);

                // The signature envelope is built from the serialized ED501 bytes, so any change
                // to ed501 after this point would not be signed.
                var ms = new MemoryStream();
                new EDSerializer().Serialize(ms, ed501);

                var processingData = new MessageProcessingData(ed501Filename, new DocInfo(ed501), DocSource.OBVEZA,
                    workplaceNumber);
                processingData.SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray());
                printLogFileName(LogMsgTypes.Trace, ((ASourceGateMessage) sourceGateMessage).Filename,
                    String.Format(Resource.CreateSigEnvelope, ed501Filename));

                return new Ed501GateProcessedMessage(((ASourceGateMessage)sourceGateMessage).GateName, processingData);
            }
            catch (Exception) when (beltatraCfg.Processing.UseDuplicateCheck)
            {
                _edRefIdDuplicatesChecker.Unregister(ed501);
                throw;
            }
        }

        /// <summary>
        /// Runs only when gate logical checking is enabled. It requires both the author and the
        /// actual receiver to be found by SwiftBic.findUIS. It also requires EDNo to be within the
        /// OBVEZA sequence range, which differs from the Own range used by CheckEd501. A
        /// non-numeric EDNo makes int.Parse throw here.
        /// </summary>
        private void doLogicalControl(ED501 ed501)
        {
            if (beltatraCfg.Processing.UseLogicalCheckGate)
            {
                var swiftBic = SwiftBic.Instance;

                if (swiftBic.findUIS(ed501.EDAuthor) == null)
                {
                    throw new GateSaxException(string.Format(Resource.gateEDAuthorNotFoundException, ed501.EDAuthor));
                }

                if (swiftBic.findUIS(ed501.ActualReceiver) == null)
                {
                    throw new GateSaxException(string.Format(Resource.gateActualReceiverNotFoundException, ed501.ActualReceiver));
                }

                if ((int.Parse(ed501.EDNo) < EdNoRange.GetMin(SequenceType.OBVEZA)) || (int.Parse(ed501.EDNo) > EdNoRange.GetMax(SequenceType.OBVEZA)))
                {
                    throw new GateSaxException(Resource.gateIncorrectEDNo + (ed501.EDNo));
                }
            }
        }
    }

    /// <summary>
    /// Ed501 holds the ED501 parsed from the file name, from preprocessing until the
    /// envelope-building stage consumes it.
    /// </summary>
    public class Ed501QueueItem : QueueItem
    {
        public ED501 Ed501 { get; set; }

        public Ed501QueueItem(GateMessage message, AQueueProcessor currentProcessor)
            : base(message, currentProcessor)
        {
        }
    }

    /// <summary>
    /// Handles items one at a time, in the order the queue enumerates them, calling the concrete
    /// gate's preprocessing.
    /// </summary>
    internal class OwnFormatPreprocessor : AQueueProcessor
    {
        private readonly GateEd501 _gate;
        private readonly ConcurrentQueue<Ed501QueueItem> _queue;

        public OwnFormatPreprocessor(GateEd501 gate, ConcurrentQueue<Ed501QueueItem> queue, AdaptiveDelay delay)
            : base(delay)
        {
            _gate = gate;
            _queue = queue;
        }

        /// <summary>
        /// After the base loop returns, every item still queued is dequeued and its message source
        /// closed. This way, items that never finished do not keep their sources open after this
        /// processor stops.
        /// </summary>
        protected override void process()
        {
            base.process();

            while (_queue.Count > 0)
            {
                Ed501QueueItem item;
                if (_queue.TryDequeue(out item))
                {
                    item.Message.CloseSource();
                }
            }
        }

        /// <summary>
        /// Returns true if at least one item assigned to this processor was handled, and sets error
        /// if any of them failed. An exception is logged and reported as an error with nothing
        /// processed.
        /// </summary>
        protected override bool processIteration(out bool error)
        {
            error = false;

            try
            {
                bool hadError = false;
                bool processed = false;

                // Enumerating a ConcurrentQueue walks a snapshot, so items enqueued during this
                // loop wait for the next iteration.
                foreach (var item in _queue)
                {
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (item.CurrentProcessor == this)
                    {
                        if (!_gate.preprocessQueueItem(item))
                        {
                            hadError = true;
                        }

                        processed = true;
                    }
                }

                error = hadError;
                return processed;
            }
            catch (Exception e)
            {
                logException(_gate.GateName, e);

                error = true;
                return false;
            }
        }
    }

    /// <summary>
    /// Same contract as the preprocessor's iteration, but the assigned items are processed in
    /// parallel, so processQueueItem can run concurrently for different items.
    /// </summary>
    internal class OwnFormatProcessor : AQueueProcessor
    {
        private readonly AGateEd501 _gate;
        private readonly ConcurrentQueue<Ed501QueueItem> _queue;

        public OwnFormatProcessor(AGateEd501 gate, ConcurrentQueue<Ed501QueueItem> queue, AdaptiveDelay delay)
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
                // An empty queue returns false without error, letting the adaptive delay handle
                // idle time.
                if (_queue.Count == 0)
                {
                    return false;
                }

                bool hadError = false;
                bool processed = false;

                Parallel.ForEach(_queue, (item, state) =>
                {
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        state.Break();
                    }

                    if (item.CurrentProcessor == this)
                    {
                        if (!_gate.processQueueItem(item))
                        {
                            hadError = true;
                        }

                        processed = true;
                    }
                });

                error = hadError;
                return processed;
            }
            catch (Exception e)
            {
                logException(_gate.GateName, e);

                error = true;
                return false;
            }
        }
    }

    public class Ed501GateProcessedMessage : AClientProcessedMessage
    {
        public Ed501GateProcessedMessage(string gateName, MessageProcessingData processingData)
            : base(gateName, processingData)
        {
        }

        /// <summary>
        /// Inserts the signature envelope with ED501 attributes in Received state and keeps the
        /// returned id. UpdateStatus relies on that id, so Save must run first.
        /// </summary>
        public override void Save(IStorage storage)
        {
            var attr = new StorageAttributes();
            attr.FileName = ProcessingData.SourceFilename;
            attr.DocType = DocTypes.ED501;
            attr.State = DocState.Received;
            attr.Source = DocSource.OBVEZA;
            attr.EDNo = DocInfo.strNumber;
            attr.EDDate = DocInfo.strDate;
            attr.EDAuthor = DocInfo.strAuthor;
            attr.WorkplaceNumber = ProcessingData.WorkplaceNumber;
            ProcessingData.IdInStorage = storage.Insert(ProcessingData.SigEnvelope, attr);

            ObvezaLog.PrintFileName(LogMsgTypes.Trace, GateName, ProcessingData.SourceFilename, Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage);
        }

        /// <summary>
        /// Changes only the control flag and state of the record already identified by IdInStorage.
        /// </summary>
        public override void UpdateStatus(IStorage storage, DocState newState)
        {
            var attr = new StorageAttributes();
            attr.Control = true;
            attr.State = newState;

            storage.UpdateAttributes(ProcessingData.IdInStorage, attr);
        }
    }
}
