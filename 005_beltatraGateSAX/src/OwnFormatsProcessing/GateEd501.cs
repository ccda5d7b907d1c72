/*
 * Provides the concrete ED501 gate: it receives files, limits the queue length, and parses each
 * file name into an ED501 before the base class builds and stores the message. Its own
 * preprocessor is placed first in the pipeline, and items enter the queue assigned to it.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using cos.Ufebs;
using obveza.Logs;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate.MessageRegistrar;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.QueueProcessing;
using beltatra.Stg;

namespace beltatra.Gate.SAX.OwnFormatsProcessing
{
    public sealed class GateEd501 : AGateEd501
    {
        public GateEd501(IMessageRegistrarFactory registrarFactory)
            : base(Properties.Resource.gateOwnName, GateComponentType.ClientComponent, registrarFactory,
                beltatraCfg.CasTransport, beltatraCfg.Own)
        {
            // The preprocessor needs this concrete type, which is why it is created here rather
            // than in the base constructor.
            _ownQueuePreprocessor = new OwnFormatPreprocessor(this, _queue, new AdaptiveDelay(50, 4));
            
            QueueProcessors = new AQueueProcessor[]
            {
                _ownQueuePreprocessor,
                _makeKaQueueProcessor,
                _removeItemQueueProcessor,
                _storeQueueProcessor,
            };
        }

        /// <summary>
        /// The gate runs only when the configuration is in participant work mode.
        /// </summary>
        protected override bool IsGateEnabled
        {
            get { return beltatraCfg.IsParticipantWorkMode(); }
        }

        private readonly AQueueProcessor _ownQueuePreprocessor;
        private readonly AEd501FilenameParserFactory _filenameParserFactory = new Ed501FilenameParserFactory();

        /// <summary>
        /// Applies backpressure: while more than 500 items are queued, it waits in 100 ms steps
        /// unless cancellation is requested. For example, with 501 items it sleeps; at 500 it
        /// enqueues.
        /// </summary>
        protected override void registerMessage(GateMessage message)
        {
            while (_queue.Count > 500 && !_cancellationTokenSource.IsCancellationRequested)
            {
                Thread.Sleep(100);
            }

            _queue.Enqueue(new Ed501QueueItem(message, _ownQueuePreprocessor));
        }

        /// <summary>
        /// On success, an item without a parsed ED501 goes straight to the store stage and one with
        /// an ED501 goes to envelope building. A missing file goes to the remover. Other failures
        /// keep the item at preprocessing.
        /// </summary>
        internal bool preprocessQueueItem(Ed501QueueItem item)
        {
            try
            {
                if (preprocessOwnFormat(item))
                {
                    if (item.Ed501 == null)
                    {
                        item.CurrentProcessor = _storeQueueProcessor;
                    }
                    else
                    {
                        item.CurrentProcessor = _makeKaQueueProcessor;
                    }
                    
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
        /// A source that cannot be opened returns false, so the item is retried rather than
        /// entered.
        /// </summary>
        private bool preprocessOwnFormat(Ed501QueueItem item)
        {
            return doProcessingStateArea(() => {

                if (!openMessageSource(item.Message))
                {
                    return false;
                }

                item.Message.MoveToErrorStgIfError = true;
                enter(item.Message);
                
                return processGateMessage(item.Message,
                    () =>
                    {
                        // A null result leaves item.Ed501 unset, which later routes the item to
                        // the store stage.
                        var ed501 = preprocessOwnFormatMessage(item.Message);
                        if (ed501 != null)
                        {
                            item.Ed501 = ed501;
                        }
                    });
            });
        }

        private ED501 preprocessOwnFormatMessage(GateMessage sourceGateMessage)
        {
            // Before the gate is initialized, no parsing happens and null is returned.
            if (!Status.Inited)
            {
                return null;
            }

            return ProcessFilename(sourceGateMessage.Filename);
        }

        /// <summary>
        /// Any error reported by the parser causes a rejection, even if parsing returned true and
        /// an ED501 was created. Errors are joined with "; ", so errors "A" and "B" give "...
        /// 'name' - A; B".
        /// </summary>
        private ED501 ProcessFilename(string filename)
        {
            var errotMessages = new List<string>();
            ED501 ed501 = null;

            string errMessage;
            // The factory chooses a parser for this file name and may report an error message,
            // which is passed into the parse call.
            var ed501Parser = _filenameParserFactory.CreateFilenameParser(filename, out errMessage);

            if (ed501Parser.ParseFilename(filename, errMessage))
            {
                ed501 = ed501Parser.CreateEd501();
            }
            

            if (ed501Parser.ErrorMessages.Count != 0)
            {
                errotMessages.AddRange(ed501Parser.ErrorMessages);
            }

            if (errotMessages.Count > 0)
            {
                var mergeField = string.Join("; ", errotMessages.ToArray());
                throw new GateSaxException(Properties.Resource.gateOwnIncorrectFilename + @" '" + filename + @"' - " + mergeField);
            }

            return ed501;
        }

        /// <summary>
        /// No workplace number is known here, so an empty one is passed. On success the ED501 is
        /// dropped from the item and the processed message takes its place.
        /// </summary>
        internal override bool processOwnFormat(Ed501QueueItem item)
        {
            return doProcessingStateArea(() =>
            {
                item.Message.MoveToErrorStgIfError = true;

                return processGateMessage(item.Message,
                    () =>
                    {
                        var processedMessage = processOwnFormatMessage(item.Message, item.Message.Filename, item.Ed501,
                            string.Empty);
                        if (processedMessage != null)
                        {
                            item.Ed501 = null;
                            item.ProcessedMessage = processedMessage;
                        }
                    });
            });
        }
    }
}
