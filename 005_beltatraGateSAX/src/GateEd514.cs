/*
 * Groups incoming SWIFT MX files into ED514 envelopes and hands them to signing and storage.
 * Listed files go into _swiftMxQueue, and SwiftMxProcessor takes them strictly in order. Each file
 * is parsed and added to the ED514Table entry keyed by receiver and sender BIC, which collects
 * containers until a size or count limit is hit or the last file of a listing arrives. Finished
 * entries move to the shared _ed514Queue for the signing and store stages, and storeMessage then
 * saves each envelope to input storage.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using cos.Ufebs;
using obveza.Logs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

namespace beltatra.Gate.SAX
{
	public class GateEd514 : AGateEd514
	{
		/// <summary>
		/// Input stage queue, holding one item per listed file for SwiftMxProcessor.
		/// </summary>
		private readonly ConcurrentQueue<QueueItem> _swiftMxQueue = new ConcurrentQueue<QueueItem>();
		private readonly AQueueProcessor _makeEd514QueueProcessor;
		/// <summary>
		/// Null until start; each key is the receiver BIC followed by the sender BIC.
		/// </summary>
		private ED514Table _ed514Table = null;

		public long Size { get; private set; }

		public ED514 Ed514 { get; set; }

		public GateEd514()
			: base(Resource.gateSwiftMxName, GateComponentType.Swift)
		{
			incDir = beltatraCfg.SwiftMx.In;

			// Registered files become messages through createIncomeGateMessage and are then queued
			// by registerMessage.
			_fileRegistrator = new IntervalCheckingFileQueue(GateName, registerFile);
			_makeEd514QueueProcessor = new SwiftMxProcessor<QueueItem>(this, _swiftMxQueue, new AdaptiveDelay(50, 4));
			// Processors are listed in pipeline order: grouping, signing, storing.
			QueueProcessors = new[]
			{
				_makeEd514QueueProcessor,
				_makeKaQueueProcessor,
				_storeQueueProcessor,
			};
		}

		public override bool initialize()
		{
			base.initialize();
			// настроечные параметры
			printLog(LogMsgTypes.Info, Resource.gateSwiftMaxDocsAmount + (beltatraCfg.SwiftMx.CountCheck ? Resource.gateDoCheck : Resource.gateDoNotCheck));
			if (beltatraCfg.SwiftMx.CountCheck)
			{
				printLog(LogMsgTypes.Info, Resource.gateSwiftMaxDocsAmount + beltatraCfg.SwiftMx.Count);
			}
			printLog(LogMsgTypes.Info, Resource.gateMaxSize + (beltatraCfg.SwiftMx.SizeCheck ? Resource.gateDoCheck : Resource.gateDoNotCheck));
			if (beltatraCfg.SwiftMx.SizeCheck)
			{
				printLog(LogMsgTypes.Info, Resource.gateMaxSize + beltatraCfg.SwiftMx.Size);
			}

			return true;
		}

		/// <summary>
		/// запускать ли модуль
		/// он работает только в режимах работы Прием и Отправка
		/// </summary>
		public override bool IsStartEnabled()
		{
			// The gate never starts in the eRequest or eConfirm work modes, whatever the input
			// settings say.
			if (beltatraCfg.BeltatraWorkMode == Cfg.EnumTypes.BeltatraWorkMode.eRequest ||
				beltatraCfg.BeltatraWorkMode == Cfg.EnumTypes.BeltatraWorkMode.eConfirm)
			{
				return false;
			}

			return base.IsStartEnabled();
		}

		protected override void registerMessage(GateMessage message)
			=> _swiftMxQueue.Enqueue(new QueueItem(message, _makeEd514QueueProcessor));


		/// <summary>
		/// Действие при внутренней ошибке
		/// </summary>
		/// <param name="errorMessage">Сообщение об ошибке</param>
		protected override void performFatalError(string errorMessage)
		{
			done();
		}

		public override int start()
		{
			// Each start begins with an empty table, so no entries carry over from an earlier run.
			_ed514Table = new ED514Table();
			(_fileRegistrator as IntervalCheckingFileQueue)?.SetUpdateInterval(Convert.ToInt32(beltatraCfg.SwiftMx.RefreshInterval));
			return base.start();
		}

		protected override bool performErrorExtension(Exception error, ASourceGateMessage message)
		{
			// для контейнера пишем в лог
			if (message is SwiftMxsGateMessage)
			{
				return false;
			}
			message.putMessageToErr(error);
			return true;
		}

		/// <summary>
		/// Создает входящее сообщение для файла в очереди
		/// </summary>
		/// <param name="queueFileInfo">Информация о файле в очереди</param>
		protected override GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
		{
			if (queueFileInfo is ListedFileInfo lfile)
			{
				// Only ListedFileInfo entries become messages; any other queue entry yields null.
				return new SwiftMxGateMessage(GateName, lfile.FullName, lfile.IsLastFile);
			}

			return null;
		}

		/// <summary>
		/// Сохранить сообщение во входное хранилище
		/// </summary>
		protected override void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message)
		{
			// Messages reaching this point are the grouped containers created when table entries
			// are flushed.
			var swiftMxMessage = (SwiftMxsGateMessage) message;
			processedMessage.Save(Stg.BeltatraStg.GateStorages.Input);
			// Sources of every grouped file are released only after the envelope has been saved.
			swiftMxMessage.ClearSources(true);
			// In automatic mode with an output directory, the record is marked ED514Ready and
			// passed on through InvokeOnOutMessage; otherwise it keeps the Created state that Save
			// gave it.
			if (beltatraCfg.Mode == Cfg.EnumTypes.WorkMode.automatically &&
			    !string.IsNullOrEmpty(outDir) &&
			    processedMessage is AClientProcessedMessage clientProcessedMessage)
			{
				clientProcessedMessage.UpdateStatus(Stg.BeltatraStg.GateStorages.Input, DocState.ED514Ready);
				InvokeOnOutMessage(clientProcessedMessage.ProcessingData);
			}
		}

		protected void process(GateMessage sourceGateMessage)
		{
			var swiftMessage = sourceGateMessage as SwiftMxGateMessage;
			try
			{
				// The length is read before the stream is closed, because AddToTable checks it
				// afterwards.
				swiftMessage.FileLength = swiftMessage.InputStream.Length;
				var swiftMxDocument = createSwiftMxDocument(swiftMessage);
				swiftMessage.CloseSource();
				var swiftMxContainer = new SwiftMxContainer(swiftMxDocument.SwiftMxHeader.BizMsgIdr,
					swiftMxDocument.SwiftMxHeader.MsgDefIdr, swiftMxDocument.Base64Document);
				AddToTable(swiftMessage, swiftMxContainer, swiftMxDocument);
			}
			finally
			{
				// The last file of a listing flushes every pending envelope, also when it is
				// refused, so no file waits for the next listing.
				if (swiftMessage.IsLastFile)
				{
					clearTable();
				}
			}
		}

		private void AddToTable(SwiftMxGateMessage swiftMxMessage, SwiftMxContainer sc, SwiftMxDocument swiftMxDocument)
		{
			// The first check uses the raw file length, whereas the running total kept in the
			// table sums decoded Base64 sizes.
			var attachmentSize = swiftMxMessage.FileLength;
			// проверяем размер файла
			if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED514, attachmentSize))
			{
				throw new GateSaxException(string.Format(Resource.gateIncorrectFileSize, swiftMxMessage.Filename, attachmentSize, beltatraCfg.SwiftMx.Size));
			}
			// Files with the same receiver and sender pair share one envelope; the key joins the
			// two BICs with the receiver first.
			var ltCode = swiftMxDocument.SwiftMxHeader.BicFiReceiver + swiftMxDocument.SwiftMxHeader.BicFiSender;
			// нет образа такого ED514 в таблице
			if (!_ed514Table.Contains(ltCode))
			{
				createEd514File(swiftMxMessage, sc, swiftMxDocument, ltCode);
			}
			else // есть образ такого ED514 в таблице
			{
				var foundElement = _ed514Table[ltCode];
				// For example, an entry holding 2 containers of 900 decoded bytes plus a 200-byte
				// file checks 1100 against the size limit and 3 against the count limit. If either
				// check fails, the current entry is queued for signing and a new entry starts with
				// this file.
				var overallAttachmentSize = foundElement.OriginAttachmentSize + attachmentSize;
				// проверяем ограничения на размер файла и количество входных сообщений

				if (!AttachmentHelper.IsAttachmentsSizeCorrect(DocTypes.ED514, overallAttachmentSize) ||
				    !AttachmentHelper.IsAttachmentCountCorrect(DocTypes.ED514, foundElement.SwiftQuantity + 1))
				{
					// сохраняем образ ED514 и создаем новую запись
					var clientProcessedMessage = new Ed514GateProcessedMessage(GateName, foundElement.Ed514);
					var item = new QueueItem(foundElement.createSwiftMxsMessage(
						GateName,
						clientProcessedMessage.SourceFilename),
						_makeKaQueueProcessor)
					{
						ProcessedMessage = clientProcessedMessage,
					};
					_ed514Queue.Enqueue(item);
					// The key is removed before createEd514File adds it again, because a
					// Hashtable-backed Add throws on a duplicate key.
					_ed514Table.Remove(ltCode);
					createEd514File(swiftMxMessage, sc, swiftMxDocument, ltCode);
				}
				else
				{
					foundElement.Add(sc, swiftMxMessage);
					ObvezaLog.PrintFileName(
						LogMsgTypes.Debug, Resource.gateSwiftMxName, swiftMxMessage.Filename, Resource.gateSwiftMessageAdded,
						swiftMxDocument.SwiftMxHeader.MsgDefIdr, swiftMxMessage.Filename, "заготовку ED514");
				}
			}
		}

		private void createEd514File(SwiftMxGateMessage swiftMtMessage, SwiftMxContainer sc, SwiftMxDocument swiftMxDocument, string ltCode)
		{
			var tmp = createHTElement(swiftMxDocument, sc, swiftMtMessage);
			_ed514Table.Add(ltCode, tmp);
			ObvezaLog.PrintFileName(
				LogMsgTypes.Debug, Resource.gateSwiftMxName, swiftMtMessage.Filename, Resource.gateSwiftMessageAdded,
				swiftMxDocument.SwiftMxHeader.MsgDefIdr, swiftMtMessage.Filename, "заготовку ED514");
		}
		
		private HTElement createHTElement(
			SwiftMxDocument sd, SwiftMxContainer sc, SwiftMxGateMessage swiftMxMessage)
		{
			// The ED514 is built first, so a failed BIC lookup throws before anything enters the
			// table.
			HTElement container = new HTElement(createEd514(sd));
			container.Add(sc, swiftMxMessage);
			return container;
		}

		protected ED514 createEd514(SwiftMxDocument sd)
		{
			// Both BICs must map to a UIS. The sender's UIS feeds the reference id, and the
			// receiver's becomes ActualReceiver.
			var swiftBic = SwiftBic.Instance;
			// провека отправителя
			var senderUis = getUisForSwitfBic(swiftBic, sd.SwiftMxHeader.BicFiSender);
			if (senderUis == null)
			{
				throw new GateSaxException(string.Format(Resource.gateSwiftSenderSWIFTBICNotFoundException, sd.SwiftMxHeader.BicFiSender));
			}

			var ed514 = new ED514();

			try
			{
				// Failures while assigning the reference id are rethrown as GateSaxException, with
				// the original as the inner exception.
				BeltatraInput.EDRefID(ed514, senderUis);
			}
			catch (Exception edRefIdException)
			{
				throw new GateSaxException(Resource.gateSwiftMxEDRefIDReceiveException, edRefIdException);
			}

			ed514.SenderSWIFTBIC = sd.SwiftMxHeader.BicFiSender;
			ed514.ReceiverSWIFTBIC = sd.SwiftMxHeader.BicFiReceiver;
			// проверяем получателя
			var receiverUis = getUisForSwitfBic(swiftBic, sd.SwiftMxHeader.BicFiReceiver);
			if (receiverUis == null)
			{
				throw new GateSaxException(string.Format(
					Resource.gateSwiftReceiverSWIFTBICNotFoundException,
					sd.SwiftMxHeader.BicFiReceiver));
			}
			ed514.ActualReceiver = receiverUis;

			if (beltatraCfg.SwiftMx.SendNotification)
			{
				ed514.IsNotice = "1";
			}

			return ed514;
		}

		private void clearTable()
		{
			try
			{
				// Before start the table is null, so there is nothing to flush.
				if (_ed514Table == null)
				{
					return;
				}
				ICollection keyCol = _ed514Table.Keys;
				// A copy of the keys is enumerated, so each queued entry can leave the table at once;
				// after a failure only the entries not yet queued stay for the next flush.
				foreach (string s in new ArrayList(keyCol))
				{
					var tmp = _ed514Table[s];
					if (tmp != null)
					{
						var clientProcessedMessage = new Ed514GateProcessedMessage(GateName, tmp.Ed514);
						var item = new QueueItem(tmp.createSwiftMxsMessage(GateName, clientProcessedMessage.SourceFilename), _makeKaQueueProcessor)
						{
							ProcessedMessage = clientProcessedMessage,
						};
						_ed514Queue.Enqueue(item);
						_ed514Table.Remove(s);
					}
				}
				_ed514Table.Clear();
			}
			catch (Exception error)
			{
				// Flush errors are logged and not rethrown, so the caller of process never sees
				// them.
				printLog(LogMsgTypes.Error, error.ToString());
			}
		}

		private bool processSwiftMx(GateMessage swiftMxMessage)
		{
			return doProcessingStateArea(() =>
			{
				// A source that cannot be opened reports the item as not processed.
				if (!openMessageSource(swiftMxMessage))
				{
					return false;
				}
				swiftMxMessage.MoveToErrorStgIfError = true;
				enter(swiftMxMessage);
				// The result tells SwiftMxProcessor whether to drop the item or put it back at the
				// tail.
				return processGateMessage(swiftMxMessage, () => process(swiftMxMessage));
			});
		}

		protected override bool makeSigEnvelope(QueueItem item)
		{
			return doProcessingStateArea(() =>
			{
				item.Message.MoveToErrorStgIfError = true;
				// Errors during signing send the grouped message to error storage; the envelope
				// call is skipped when ProcessedMessage is not an Ed514GateProcessedMessage.
				return processGateMessage(item.Message, () =>
				{
					(item.ProcessedMessage as Ed514GateProcessedMessage)?.MakeSigEnvelope();
				});
			});
		}

		protected class HTElement
		{
			/// <summary>
			/// Source messages of the grouped files in arrival order, handed to the container
			/// message on flush.
			/// </summary>
			private readonly List<SwiftMxGateMessage> _messages = new List<SwiftMxGateMessage>();
			/// <summary>
			/// Counts the containers inside the ED514, not the entries in the message list.
			/// </summary>
			public int SwiftQuantity => Ed514.SwiftMxContainer.Count;
			/// <summary>
			/// Sum of decoded Base64 document lengths, not of file sizes.
			/// </summary>
			public long OriginAttachmentSize { get; private set; }

			public ED514 Ed514 { get; }

			public HTElement(ED514 ed514)
			{
				Ed514 = ed514;
			}

			public void Add(SwiftMxContainer container, SwiftMxGateMessage swiftMessage)
			{
				_messages.Add(swiftMessage);
				Ed514.SwiftMxContainer.Add(container);
				// The quantity text is rewritten on every Add, so it matches the container list.
				Ed514.SWIFTContainerQuantity = Ed514.SwiftMxContainer.Count.ToString();
				// For example, an 8-character Base64 string decodes to 6 bytes and adds 6.
				OriginAttachmentSize += Convert.FromBase64String(container.SWIFTDocument).Length;
			}

			public SwiftMxsGateMessage createSwiftMxsMessage(string gateName, string filename)
			{
				// The container message receives this list itself, not a copy of it.
				return new SwiftMxsGateMessage(gateName, filename, _messages);
			}
		}
		
		protected class ED514Table : DictionaryBase
		{
			/// <summary>
			/// A missing key gives null instead of throwing.
			/// </summary>
			public HTElement this[string key]
			{
				get
				{
					if (!Dictionary.Contains(key))
					{
						return null;
					}
					return (HTElement) Dictionary[key];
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

		protected class SwiftMxProcessor<TQueueItem> : AQueueProcessor
			where TQueueItem : QueueItem
		{
			private readonly GateEd514 _gate;
			private readonly ConcurrentQueue<TQueueItem> _queue;

			public SwiftMxProcessor(GateEd514 gate, ConcurrentQueue<TQueueItem> queue, AdaptiveDelay delay) : base(delay)
			{
				_gate = gate;
				_queue = queue;
			}

			/// <summary>
			/// Drains any leftover items after the base loop ends, closing each message source.
			/// </summary>
			protected override void process()
			{
				base.process();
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
					// Only the head item is examined, so files are taken strictly in queue order.
					if (_queue.Count == 0 || !_queue.TryPeek(out TQueueItem item))
					{
						return false;
					}
					// A head item addressed to another stage stops this stage and is not reported
					// as an error.
					if (item.NextProcessor != this)
					{
						return false;
					}

					// The item stays at the head while it is processed and is dequeued only
					// afterwards.
					bool processed = _gate.processSwiftMx(item.Message);

					_queue.TryDequeue(out item);
					if (processed)
					{
						return true;
					}
					// An unprocessed item moves to the tail and the iteration reports an error, so
					// later files are tried next.
					_queue.Enqueue(item);
				}
				catch (Exception e)
				{
					logException(_gate.GateName, e);
				}
				error = true;
				return false;
			}
		}
	}
}
