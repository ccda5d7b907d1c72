using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using cos.Ufebs;
using obveza.Ufebs.Serialization;
using cos.Ufebs.SWIFT;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Logs;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Cfg.Helpers;
using beltatra.Cfg.EnumTypes;
using beltatra.Stg;
using beltatra.Gate.ProcessingData;

namespace beltatra.Gate.SAX
{
	/// <summary>
	/// Gathers SWIFT MT files into ED503 containers, one open container per receiver and sender LT
	/// code pair.
	/// </summary>
	public class GateEd503 : AGateEd503
	{
		/// <summary>
		///   Собственно таблица H.T.
		/// </summary>
		private ED503Table _ed503Table;

		/// <summary>
		/// Очередь SWIFT MT
		/// </summary>
		protected readonly ConcurrentQueue<QueueItem> _swiftMtQueue = new ConcurrentQueue<QueueItem>();

		/// <summary>
		/// Listed first in QueueProcessors, ahead of receipt making and storage.
		/// </summary>
		private readonly AQueueProcessor _makeEd503QueueProcessor; //Добавляет сообщение к контейнеру ED503. (В конец процессов!)

		public GateEd503() : base(Properties.Resource.gateSwiftName, GateComponentType.SAXSwift)
		{
			incDir = beltatraCfg.Swift.In;

			_fileRegistrator = new IntervalCheckingFileQueue(GateName, new fqEventHandler(registerFile));

			_makeEd503QueueProcessor = new SwiftMtProcessor<QueueItem>(this, _swiftMtQueue, new AdaptiveDelay(50, 4));

			QueueProcessors = new[]
							  {
								  _makeEd503QueueProcessor, _makeKaQueueProcessor, _storeQueueProcessor
							  };
		}

		public override bool initialize()
		{
			base.initialize();

			printLog(LogMsgTypes.Info, Properties.Resource.gateSwiftMaxDocsAmount + (beltatraCfg.Swift.CountCheck ? Properties.Resource.gateDoCheck : Properties.Resource.gateDoNotCheck));

			if (beltatraCfg.Swift.CountCheck)
				printLog(LogMsgTypes.Info, Properties.Resource.gateSwiftMaxDocsAmount + beltatraCfg.Swift.Count);

			printLog(LogMsgTypes.Info, Properties.Resource.gateMaxSize + (beltatraCfg.Swift.SizeCheck ? Properties.Resource.gateDoCheck : Properties.Resource.gateDoNotCheck));

			if (beltatraCfg.Swift.SizeCheck)
				printLog(LogMsgTypes.Info, Properties.Resource.gateMaxSize + beltatraCfg.Swift.Size);

			printLog(LogMsgTypes.Info, Properties.Resource.gateSwiftRenum + (beltatraCfg.Swift.Renum ? Properties.Resource.gateDoControl : Properties.Resource.gateDoNotControl));

			return true;
		}


		public override bool IsStartEnabled()
		{
			//Режим SAX
			switch (beltatraCfg.BeltatraWorkMode)
			{
				// The SAX work modes never start this gate.
				case BeltatraWorkMode.SAXGate:
				case BeltatraWorkMode.SAXGateFull:
					return false;
			}

			return base.IsStartEnabled();
		}

		/// <summary>
		/// Помещает MT сообщение в очередь на обработку.
		/// </summary>
		/// <param name="message">Файл SWIFT</param>
		protected override void registerMessage(GateMessage message)
		{
			_swiftMtQueue.Enqueue(new QueueItem(message, _makeEd503QueueProcessor));
		}

		/// <summary>
		/// Stopping here leaves later files queued but unprocessed until restart.
		/// </summary>
		protected override void performFatalError(string errorMessage)
		{
			//наличие ошибки - признак останова склейщика, сообщения будут приниматься в очередь
			//но не обрабатываться до перезапуска
			done();
		}

		#region Start

		public override int start()
		{
			// Each start begins with an empty table, so containers still open from a previous run
			// are not carried over.
			_ed503Table = new ED503Table();

			(_fileRegistrator as IntervalCheckingFileQueue)?.SetUpdateInterval(Convert.ToInt32(beltatraCfg.Swift.RefreshInterval));

			return base.start();
		}
		#endregion Start

		#region Удобные функции

		protected override bool performErrorExtension(Exception error, ASourceGateMessage message)
		{
			//Дополнение для файлов не SwiftMt
			if (message is SwiftMTsGateMessage) return false;
			message.putMessageToErr(error);
			return true;
		}

		/// <summary>
		/// Создает сообщения для обработки
		/// </summary>
		/// <param name="queueFileInfo"></param>
		/// <returns></returns>
		protected override GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
		{
			//Поток сообщения открывается позже, при вынимании из очереди
			var lfi = queueFileInfo as ListedFileInfo;
            if (lfi != null)
                return new SwiftMtGateMessage(GateName, lfi.FullName, lfi.IsLastFile);
			// Only ListedFileInfo produces a message; other kinds yield null.
			return null;
		}

        protected override void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message)
		{
            var msg = (SwiftMTsGateMessage)message;

			processedMessage.Save(BeltatraStg.GateStorages.Input);
			msg.ClearSources(true);

			if ((beltatraCfg.Mode == WorkMode.OwnFormat) && (!string.IsNullOrEmpty(outDir)))
			{
				var proc = processedMessage as AClientProcessedMessage;
				if (proc != null)
				{
					proc.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.Registered);
					InvokeOnOutMessage(proc.ProcessingData);
				}
			}
		}

		/// <summary>
		/// Основная процедура получения и разбора входящих сообщений.
		/// </summary>
		protected void process(GateMessage sourceGateMessage)
		{
			var msg = sourceGateMessage as SwiftMtGateMessage;
			try
			{
				SwiftDocument sd = createSwiftDocument(msg);
				// The parsed document holds what is needed, so the source is closed straight away.
				msg.CloseSource();

				// With Renum on, every message takes the next number from the "swift" sequence.
				string swift = beltatraCfg.Swift.Renum ? sd.GetRenumberedSwift(BeltatraSeq.GetNextNo(SequenceType.Swift, "swift")) : sd.Swift;
				var sc = new SwiftContainer(sd.H1.TerminalSessionNum, "MT" + sd.H2.MsgType, swift);

				addToTable(msg, sc, sd);
			}
			finally
			{
				// The last file of a listing flushes every pending envelope, also when it is refused,
				// so no file waits for the next listing.
				if (msg.IsLastFile) clearTable();
			}
		}

		/// <summary>
		/// Добавляет новый элемент в хештаблицу
		/// </summary>
		/// <param name="swiftMtMessage"></param>
		/// <param name="swiftContainer"></param>
		/// <param name="sd"></param>
		private void addToTable(SwiftMtGateMessage swiftMtMessage, SwiftContainer swiftContainer, SwiftDocument sd)
		{
			//проверяем на правильность размеры файла
			long containerLength = swiftContainer.SWIFTDocument.Length;
			// A single message over the size limit is rejected before it can be grouped.
			if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED503, containerLength))
			{
				throw new GateSaxException(string.Format(Properties.Resource.gateIncorrectFileSize, swiftMtMessage.Filename, containerLength, beltatraCfg.Swift.Size));
			}

			// Key is receiver LT code followed by sender LT code, so messages are grouped only
			// when both match.
			string ltCode = sd.H2.LTCode11 + sd.H1.LTCode11;

			if (!_ed503Table.Contains(ltCode))
			{
				createNewEd503File(swiftMtMessage, swiftContainer, sd, ltCode);
			}
			else
			{
				//Нашли данные для этого Eq и LT. Distr одинаковые.
				//Теперь вычисляем по совокупности 
				HTElement htElement = _ed503Table[ltCode];

				//аккумулируем ожидаемые размеры вложений
				long attachSize = htElement.OriginAttachmentSize + containerLength;

				// If adding this message would exceed the size or count limit, the old container
				// is sent as is and a new one starts with this message. With a count limit of 3
				// and 3 messages held, the fourth opens a new container.
				if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED503, attachSize) ||
					!AttachmentHelper.IsAttachmentCountCorrect(DocTypes.ED503, htElement.SwiftQuantity + 1))
				{
					//Если превышен размер или количество сообщений, то накидываем в очередь старый контейнер, так как он готов
					//Создаем вторичное сообщение и закидываем в очередь
					var processedGateSwiftMessage = new Ed503GateProcessedMessage(GateName, htElement.Ed503);
					var queueItem = new QueueItem(htElement.createSwiftMTsMessage(GateName, processedGateSwiftMessage.SourceFilename), _makeKaQueueProcessor)
									{
										ProcessedMessage = processedGateSwiftMessage
									};
					_ed503Queue.Enqueue(queueItem);

					//и создаем новое сообщение для занесения в таблицу
					_ed503Table.Remove(ltCode);
					createNewEd503File(swiftMtMessage, swiftContainer, sd, ltCode);
				}
				else
				{
					htElement.Add(swiftContainer, swiftMtMessage);
					ObvezaLog.PrintFileName(LogMsgTypes.Debug, Properties.Resource.gateSwiftName, swiftMtMessage.Filename, Properties.Resource.gateSwiftMessageAdded, sd.H2.MsgType, swiftMtMessage.Filename, "заготовку ED503");
				}
			}
		}

		private void createNewEd503File(SwiftMtGateMessage swiftMtMessage, SwiftContainer swiftContainer, SwiftDocument sd, string ltCode)
		{
			HTElement htElement = createHTElement(sd, swiftContainer, swiftMtMessage);

			//Помещаем созданный mObject в таблицу
			_ed503Table.Add(ltCode, htElement);

			ObvezaLog.PrintFileName(LogMsgTypes.Debug, Properties.Resource.gateSwiftName, swiftMtMessage.Filename, Properties.Resource.gateSwiftMessageAdded, sd.H2.MsgType, swiftMtMessage.Filename, "заготовку ED503");
		}

		private HTElement createHTElement(SwiftDocument sd, SwiftContainer sc, SwiftMtGateMessage swiftMtMessage)
		{
			//Создаем и помещаем в хештаблицу
			var ed503 = createEd503(sd);
			var mObject = new HTElement(ed503);

			mObject.Add(sc, swiftMtMessage);
			return mObject;
		}

        protected ED503 createEd503(SwiftDocument sd)
        {
			SwiftBic bClassif = SwiftBic.Instance;
			
			string swiftSender = getUisForSwitfBic(bClassif, sd.H1);

			if (swiftSender == null)
			{
				throw new GateSaxException(string.Format(Properties.Resource.gateSwiftSenderSWIFTBICNotFoundException, sd.H1.LTCode11));
			}

			var ed503 = new ED503();

			try
            {
				// Failures while getting an EDRefID are rethrown as GateSaxException, with the
				// original as inner exception.
				BeltatraInput.EDRefID(ed503, swiftSender);
			}
			catch (Exception e)
            {
                throw new GateSaxException(Properties.Resource.gateSwiftEDRefIDReceiveException, e);
			}

			ed503.SenderSWIFTBIC = sd.H1.LTCode11;
			ed503.ReceiverSWIFTBIC = sd.H2.LTCode11;

			string swiftRecipient = getUisForSwitfBic(bClassif, sd.H2);

			if (swiftRecipient == null)
			{
				throw new GateSaxException(string.Format(Properties.Resource.gateSwiftReceiverSWIFTBICNotFoundException, sd.H2.LTCode11));
			}

			ed503.ActualReceiver = swiftRecipient;

			// The notice flag is set only when notifications are on; otherwise IsNotice stays
			// unset.
			if (beltatraCfg.Swift.SendNotification)
				ed503.IsNotice = "1";
			return ed503;
        }

		/// <summary>
		/// Закрывает контейнер и помещает его в очередь, затем очищает таблицу
		/// </summary>
		private void clearTable()
		{
			try
			{
				// The table is null until start has run.
				if (_ed503Table == null) return;
				foreach (string strKey in new ArrayList(_ed503Table.Keys))
				{
					HTElement htElement = _ed503Table[strKey];
					//В случае пустоты возвращает null
					if (htElement != null)
					{
						//Создаем вторичное сообщение и закидываем в очередь
						var processedGateSwiftMessage = new Ed503GateProcessedMessage(GateName, htElement.Ed503);
						var queueItem = new QueueItem(htElement.createSwiftMTsMessage(GateName, processedGateSwiftMessage.SourceFilename), _makeKaQueueProcessor)
						{
							ProcessedMessage = processedGateSwiftMessage
						};

						_ed503Queue.Enqueue(queueItem);
						_ed503Table.Remove(strKey);
					}
				}
				// The keys are copied, so each queued container leaves the table at once; after a
				// failure only those not yet queued stay for the next flush.
				_ed503Table.Clear();
			}
			catch (Exception er)
			{
				printLog(LogMsgTypes.Error, er.ToString());
			}
		}

		#endregion //Удобные функции

		#region Наследуемые функции

		private bool processSwiftMt(GateMessage swiftMtMessage)
		{
            return doProcessingStateArea(() =>
			{
                //Открывает исходный файл
                if (!openMessageSource((StoredSourceMessage)swiftMtMessage))
                    return false;

                //Если read-only - переименование в ошибочные
                swiftMtMessage.MoveToErrorStgIfError = true;

                enter(swiftMtMessage);

                //Разбор сообщения
                return processGateMessage(swiftMtMessage, () => process(swiftMtMessage));
            });
        }

		protected override bool makeSigEnvelope(FileRegistratorGate.QueueItem item)
        {
            return doProcessingStateArea(() =>
			{
                //Если read-only - переименование в ошибочные
                item.Message.MoveToErrorStgIfError = true;

                //Обработка файла (проверка по схеме и создание исходящего сообщения
                return processGateMessage(item.Message, () => (item.ProcessedMessage as Ed503GateProcessedMessage)?.MakeSigEnvelope());
            });
        }

		#endregion //Наследуемые функции

		#region Вспомогательный класс

		/// <summary>
		/// Структура элемента, добавляется в хеш таблицу
		/// </summary>
		protected class HTElement
		{
			public const int headerSize = 300;
			public const int containerSize = 150;

			public int SwiftQuantity => Ed503.SWIFTContainer.Count;
			public long OriginAttachmentSize { get; private set; }
			public ED503 Ed503 { get; }

			private readonly List<SwiftMtGateMessage> _messages = new List<SwiftMtGateMessage>();

			/// <summary>
			/// Конструктор
			/// </summary>
			public HTElement(ED503 ed503)
			{
				Ed503 = ed503;
			}

			public void Add(SwiftContainer container, SwiftMtGateMessage swiftMessage)
			{
				_messages.Add(swiftMessage);

				Ed503.SWIFTContainer.Add(container);
				// The quantity string is kept equal to the actual container count.
				Ed503.SWIFTContainerQuantity = Ed503.SWIFTContainer.Count.ToString();

				OriginAttachmentSize += container.SWIFTDocument.Length;
			}

			public SwiftMTsGateMessage createSwiftMTsMessage(string gateName, string filename)
			{
				return new SwiftMTsGateMessage(gateName, filename, _messages);
			}
		}

		/// <summary>
		///   Собственная хеш-таблица для файлов ED503
		/// </summary>
		protected class ED503Table: DictionaryBase
		{
			public HTElement this[string key]
			{
				get
				{
					// A missing key returns null rather than throwing.
					return !Dictionary.Contains(key) ? null : (HTElement)Dictionary[key];
				}
			}

			public ICollection Keys => Dictionary.Keys;

			public bool Contains(string key)
			{
				return Dictionary.Contains(key);
			}

			public void Add(string key, HTElement htElement)
			{
				Dictionary.Add(key, htElement);
			}

			public void Remove(string key)
			{
				Dictionary.Remove(key);
			}

		}
		#endregion Вспомогательный класс

		#region Вспомогательный класс

		/// <summary>
		/// Главный процессор, проверяет следующий процессор и
		/// выполняет заданное ему действие
		/// </summary>
		protected class SwiftMtProcessor<TQueueItem>: AQueueProcessor
			where TQueueItem: QueueItem
		{
			private readonly GateEd503 _gate;
			private readonly ConcurrentQueue<TQueueItem> _queue;

			public SwiftMtProcessor(GateEd503 gate, ConcurrentQueue<TQueueItem> queue, AdaptiveDelay delay)
				:base(delay)
			{
				_gate = gate;
				_queue = queue;
			}

            protected override void process()
            {
	            // When the base loop ends, the sources of items still queued are closed.
	            base.process();
	            //после отмены задачи производится очистка очереди
                while (_queue.Count > 0)
					{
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
                    //Проверяем - является ли процессор следующим у первого элемента в очереди
                    if (_queue.Count == 0 || !_queue.TryPeek(out var item))
					return false;

				if (item.NextProcessor != this)
					return false;

				//получаем первый элемент
				var cancelled = _gate.processSwiftMt(item.Message);

				// The head item is dequeued after processing, whatever the outcome.
				_queue.TryDequeue(out item);
				
				//ошибка - перемещаем элемент в конец очереди
				//cancel - разбор прерывается и файл должен быть прочитан повторно
                if (cancelled)
				{
					// A true result ends the item's stay in the queue.
					return true;
				}

				// Otherwise the item goes to the tail and the iteration reports an error.
				_queue.Enqueue(item);
				}
				catch (Exception er)
				{
					// An exception is logged and also reported as an error.
					logException(_gate.GateName, er);
				}

				error = true;
				return false;
			}
		}
		#endregion Вспомогательный класс
	}
}
