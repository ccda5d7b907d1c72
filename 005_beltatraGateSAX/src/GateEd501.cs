/*
 * Gate that builds an ED501 electronic document from the name of a file found in the own-format
 * input directory. Three queue processors share the base queue: the preprocessor defined here
 * parses the file name into an ED501, items that received one go to the inherited processor that
 * builds the message, and items without one go straight to the store processor. Ownership of an
 * item is held in its NextProcessor. The gate runs only when the own-format input is enabled and
 * the work mode is neither ToDC nor None.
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
using System.Collections.Generic;

namespace beltatra.Gate.SAX
{
    /// <summary>
    /// Шлюз, предназначенный для формирования электронного документа формата УФЭБС из файла собственного формата.
    /// </summary>
    public sealed class GateEd501 : AGateEd501
    {
        /// <summary>
        /// Обрабатывает очередь разбора формата "собственного" (очереди разбора файлов)
        /// </summary>
        private readonly AQueueProcessor _ownQueuePreprocessor;
        /// <summary>
        /// Провайдер для создания парсера имени файла для формирования исходного ED501
        /// </summary>
        private readonly AEd501FilenameParserFactory _filenameParserFactory = new Ed501FilenameParserFactory();

        /// <summary>
        /// Конструктор.
        /// </summary>
        public GateEd501()
            : base(Resource.gateOwnName, GateComponentType.OwnFormatGate)
        {
            // Input directory comes from the own-format section of the configuration.
            incDir = beltatraCfg.Own.In;

            // Only the preprocessor is created here; the other two processors come from the base
            // class.
            _ownQueuePreprocessor = new OwnFormatPreprocessor(this, _queue, new AdaptiveDelay(50, 4));

            QueueProcessors = new AQueueProcessor[]
                              {
                                  _ownQueuePreprocessor,
                                  _makeKaQueueProcessor,
                                  _storeQueueProcessor
                              };
        }

        /// <summary>
        /// Проверяет, можно ли запустить шлюз
        /// </summary>
        protected override bool IsGateEnabled
        {
            // Start depends only on the own-format input switch.
            get { return beltatraCfg.Own.InEnabled; }
        }

        /// <summary>
        /// Проверяет, что режим работы СПФС клиента допускает работу шлюза
        /// </summary>
        protected override bool IsGateModeValid
        {
            get
            {
                // ToDC and None are the two modes that disable this gate.
                return beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.ToDC
                       && beltatraCfg.BeltatraWorkMode != BeltatraWorkMode.None;
            }
        }

        /// <summary>
        /// Добавление файла в очередь разбора "собственного" формата
        /// </summary>
        protected override void registerMessage(GateMessage message)
        {
            // New items start with the preprocessor; the later processors skip them until it
            // reassigns them.
            _queue.Enqueue(new Ed501QueueItem(message, _ownQueuePreprocessor));
        }

        /// <summary>
        /// Opens the source, sets the error-storage flag, calls enter, then runs parsing inside
        /// processGateMessage; returns false if the source cannot be opened.
        /// </summary>
        private bool preprocessOwnFormat(Ed501QueueItem item)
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
                    var ed501 = preprocessOwnFormatMessage(item.Message);

                    // A null result leaves item.Ed501 as it is, which routes the item to the store
                    // processor.
                    if (ed501 != null)
                    {
                        item.Ed501 = ed501;
                    }
                });
            });
        }

        /// <summary>
        /// Предобработка исходного сообщения
        /// </summary>
        private ED501 preprocessOwnFormatMessage(GateMessage sourceGateMessage)
        {
            // Before the gate status is Inited no parsing is done and null is returned.
            return !Status.Inited 
                ? null
                : ProcessFilename(sourceGateMessage.Filename);
        }

        /// <summary>
        /// Разбор имени файла с целью получения исходного ED501
        /// </summary>
        private ED501 ProcessFilename(string filename)
        {
            var errs = new List<string>();
            ED501 registry = null;

            // The factory chooses the parser and outputs the format that is then passed back to
            // the same parser.
            var filenameParser = _filenameParserFactory.CreateFilenameParser(filename, out var format);
            if (filenameParser.ParseFilename(filename, format))
            {
                // An ED501 is built only when parsing succeeded.
                registry = filenameParser.CreateEd501();
            }
            if (filenameParser.ErrorMessages.Count != 0)
            {
                errs.AddRange(filenameParser.ErrorMessages);
            }
            // Any parser error message throws, even if an ED501 was built; with errors "a" and "b"
            // for file f the text ends with " 'f' - a; b".
            if (errs.Count > 0)
            {
                var strErrs = string.Join("; ", errs.ToArray());
                throw new GateSaxException(Resource.gateOwnIncorrectFilename + " '" + filename + "' - " +
                                           strErrs);
            }
            // Null when parsing failed without any error message.
            return registry;
        }

        /// <summary>
        /// Обработчик очереди "своих" форматов
        /// </summary>
        private class OwnFormatPreprocessor : AQueueProcessor
        {
            private readonly GateEd501 _gate;
            private readonly ConcurrentQueue<Ed501QueueItem> _queue;

            public OwnFormatPreprocessor(
                GateEd501 gate,
                ConcurrentQueue<Ed501QueueItem> queue,
                AdaptiveDelay delay)
                : base(delay)
            {
                _gate = gate;
                _queue = queue;
            }

            /// <summary>
            /// After the base loop ends, remaining items are dequeued and their sources closed,
            /// whichever processor owns them.
            /// </summary>
            protected override void process()
            {
                base.process();

                while (_queue.Count > 0)
                {
                    // If another thread took the item first, TryDequeue fails and the loop
                    // re-checks the count.
                    if (_queue.TryDequeue(out var item))
                    {
                        item.Message.CloseSource();
                    }
                }
            }

            protected override bool processIteration(out bool error)
            {
                error = false;

                try
                {
                    var hadError = false;
                    var processed = false;

                    // Unlike the agent gate, items are processed one at a time in queue order over
                    // a snapshot of the queue.
                    foreach (var item in _queue)
                    {
                        // Cancellation is checked before each item; an item already started
                        // finishes.
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        if (!ReferenceEquals(item.NextProcessor, this))
                        {
                            continue;
                        }

                        if (_gate.preprocessOwnFormat(item))
                        {
                            // Items with an ED501 go on to message building, items without go
                            // directly to storing.
                            item.NextProcessor = item.Ed501 == null
                                                     ? (AQueueProcessor)_gate._storeQueueProcessor
                                                     : _gate._makeKaQueueProcessor;
                        }
                        else
                        {
                            // On failure the item stays with this processor.
                            hadError = true;
                        }

                        processed = true;
                    }

                    error = hadError;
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

        /// <summary>
        /// Builds the processed message from the ED501 attached to the item; unlike
        /// preprocessOwnFormat it does not open the source or call enter.
        /// </summary>
        protected override bool processOwnFormat(Ed501QueueItem item)
        {
            return doProcessingStateArea(
                () =>
                {
                    item.Message.MoveToErrorStgIfError = true;

                    return processGateMessage(item.Message, () =>
                    {
                        var message = processOwnFormatMessage(item.Message, item.Message.Filename, item.Ed501, string.Empty);

                        // A null message leaves Ed501 and ProcessedMessage unchanged on the item.
                        if (message == null)
                        {
                            return;
                        }

                        // The ED501 is released once the processed message exists.
                        item.Ed501 = null;
                        item.ProcessedMessage = message;
                    });
                });
        }
    }
}
