/*
 * Takes ED501 documents from workstation files, checks them, and turns each one into a processed
 * message with a signature envelope that is saved to the gate's input storage. Items wait in one
 * shared concurrent queue. Each item's NextProcessor decides which processor may act on it: the
 * own-format processor runs the derived processOwnFormat and, on success, hands the item to the
 * store processor. With duplicate checking on, processOwnFormatMessage registers the document's
 * reference in an in-memory checker, and storeMessage unregisters it after the save attempt. A
 * reference is therefore held in memory only while its document is in flight.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Serialization;
using obveza.Logs;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.EnumTypes;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate.ProcessingData;
using beltatra.Stg;

namespace beltatra.Gate.SAX
{
	public abstract class AGateEd501 : FileRegistratorGate
	{
		protected const string FILE_EXTENSION = ".ED501";
		/// <summary>
		/// Both processors read this one queue; an item's NextProcessor, not its position, selects
		/// the processor that handles it.
		/// </summary>
		protected readonly ConcurrentQueue<Ed501QueueItem> _queue = new ConcurrentQueue<Ed501QueueItem>();

		/// <summary>
		/// In-memory register of the references of documents now being processed; it is used only
		/// when UseDuplicateCheck is on.
		/// </summary>
		private readonly EdRefIdDuplicatesChecker _edRefIdDuplicatesChecker = new EdRefIdDuplicatesChecker();

		protected readonly AQueueProcessor _makeKaQueueProcessor; //Делает файл квитанции

		protected readonly AQueueProcessor _storeQueueProcessor; //Сохраняет в исходящее хранилище

		protected abstract bool IsGateEnabled { get; }

		protected abstract bool IsGateModeValid { get; }

		protected abstract bool processOwnFormat(Ed501QueueItem item);

		protected AGateEd501(string name, GateComponentType componentType)
			: base(name, componentType)
		{
			outDir = Directories.Exchange.Snd;

			// The file queue calls registerFile for each file it picks up.
			_fileRegistrator = new TFileQueue(registerFile);

			_makeKaQueueProcessor = new OwnFormatProcessor(this, _queue, new AdaptiveDelay(100, 5));
			_storeQueueProcessor = new QueueSaver<Ed501QueueItem>(this, _queue, new AdaptiveDelay(50, 4));
		}

		public override bool IsStartEnabled()
		{
			// The mode check comes first: an invalid mode, a disabled gate or a missing input
			// directory blocks the start, and only the missing directory is logged.
			if (!IsGateModeValid) return false;
			if (IsGateEnabled)
			{
				if (!Directory.Exists(incDir))
				{
					printLog(LogMsgTypes.Error, Properties.Resource.gateDirectoryUnaviable + incDir);
					return false;
				}
				else return true;
			}
			else return false;
		}

		/// <summary>
		/// Lazily yields one resource message per failed rule, so an empty sequence means the
		/// document passed. EDNo must parse as a long within the ED501CA range; "abc" fails the
		/// parse and yields the number message.
		/// </summary>
		protected IEnumerable<string> CheckEd501(ED501 ed501)
		{
			if (String.IsNullOrEmpty(ed501.EDAuthor)) yield return Properties.Resource.gateIsoUcSenderFind;

			if (String.IsNullOrEmpty(ed501.ActualReceiver)) yield return Properties.Resource.gateIsoUcRecipientFind;

			long tmpInt;
			if (!long.TryParse(ed501.EDNo, out tmpInt)
				|| (tmpInt < EdNoRange.GetMin(SequenceType.ED501CA))
				|| (tmpInt > EdNoRange.GetMax(SequenceType.ED501CA)))
				yield return Properties.Resource.gateIsoMessageNumber;
		}

		public override bool initialize()
		{
			printLog(LogMsgTypes.Info, Properties.Resource.gateInputDir + incDir + (beltatraCfg.Own.InEnabled ? Properties.Resource.gateDirectoryEnabled : Properties.Resource.gateDirectoryDisabled));
			printLog(LogMsgTypes.Info, Properties.Resource.gateOutputDir + outDir);
			printLog(LogMsgTypes.Info, Properties.Resource.gateMaxSize + (beltatraCfg.Own.SizeCheck ? Properties.Resource.gateDoCheck : Properties.Resource.gateDoNotCheck));
			if (beltatraCfg.Own.SizeCheck)
				printLog(LogMsgTypes.Info, Properties.Resource.gateMaxSize + beltatraCfg.Own.Size);
			return true;
		}

		protected override void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message)
		{
			//вызываем спецрегистратор исходящих документов
			var proc = processedMessage as AClientProcessedMessage;

			try
			{
				processedMessage.Save(BeltatraStg.GateStorages.Input);
				message.ClearSources(true);
			}
			finally
			{
				// This runs in finally, so the reference is released even when Save throws and a
				// later retry is not refused as an in-flight duplicate.
				if (beltatraCfg.Processing.UseDuplicateCheck)
				{
					if (proc?.ProcessingData?.EdRefId != null)
					{
						_edRefIdDuplicatesChecker.Unregister(proc.ProcessingData.EdRefId);
					}
				}
			}

			// Only in OwnFormat mode, with an output directory and a client-type message, is the
			// status set to Registered and the out event raised.
			if (beltatraCfg.Mode == WorkMode.OwnFormat)
			{
				if (!string.IsNullOrEmpty(outDir) && proc != null)
				{
					proc.UpdateStatus(BeltatraStg.GateStorages.Input, DocState.Registered);
					InvokeOnOutMessage(proc.ProcessingData);
				}
			}
		}

		protected AProcessedMessage processOwnFormatMessage(GateMessage sourceGateMessage, string ed501Filename, ED501 ed501, string workplaceNumber)
		{
			if (beltatraCfg.Processing.UseDuplicateCheck)
			{
				// Register returns false when the same reference is already in flight. The throw
				// comes before the try, so the catch below does not unregister the other
				// document's entry.
				if (!_edRefIdDuplicatesChecker.Register(ed501))
				{
					throw new GateSaxException(Properties.Resource.gateDuplicateCheckFailedException + " : " + ed501.EDAuthor + " " + ed501.EDDate + " " + ed501.EDNo);
				}
			}

			try
			{
				if (beltatraCfg.Processing.UseDuplicateCheck)
				{
					// The storage lookup catches documents already saved, which the in-memory
					// checker no longer holds.
					if (BeltatraStg.GateStorages.Input.ExistsEdRefId(ed501.EDAuthor, ed501.EDDate, ed501.EDNo))
					{
						throw new GateSaxException(Properties.Resource.gateDuplicateCheckFailedException + " : " + ed501.EDAuthor + " " + ed501.EDDate + " " + ed501.EDNo);
					}
				}

				ed501.ProprietoryDocumentStream = sourceGateMessage.InputStream;
				// The source filename is stored as Windows-1251 bytes encoded in base64.
				ed501.ProprietoryAttachment = Convert.ToBase64String(Encoding.GetEncoding(1251).GetBytes(sourceGateMessage.Filename)); //В base64

				//Проверка размера ВЛОЖЕНИЙ в файле
				long attachmentsLength;
				// This runs after the document stream is attached, so the checked size includes
				// it.
				if (!AttachmentHelper.IsAttachmentsSizeCorrect(ed501, out attachmentsLength))
				{
					throw new GateSaxException(string.Format(Properties.Resource.gateIncorrectFileSize, sourceGateMessage.Filename, attachmentsLength, beltatraCfg.Own.Size));
				}

				doLogicalControl(ed501);

				var msXMLEd501 = new MemoryStream();
				new EDSerializer().Serialize(msXMLEd501, ed501);

				var processingDataEd50X = new MessageProcessingData(ed501Filename, new DocInfo(ed501),
																	DocSource.WorkstationGate, workplaceNumber);

				// The envelope is built from the serialized XML bytes of the completed ED501.
				processingDataEd50X.SigEnvelope = Utils.MakeSigEnvelope(msXMLEd501.ToArray());
				printLogFileName(LogMsgTypes.Debug, sourceGateMessage.Filename,
								 string.Format(Properties.Resource.CreateSigEnvelope, ed501Filename));

				return new Ed501GateProcessedMessage(sourceGateMessage.GateName, processingDataEd50X);
			}
			catch
			{
				// Any failure after a successful registration releases it; the bare throw keeps
				// the original exception.
				if (beltatraCfg.Processing.UseDuplicateCheck)
				{
					_edRefIdDuplicatesChecker.Unregister(ed501);
				}
				throw;
			}
		}

		/// <summary>
		/// Проверяем согласованность ЭД:
		/// · ED501/EDAuthor;
		/// · ED501/ActualReceiver;
		/// · ED501/EDNo.
		/// 
		/// </summary>
		/// <param name="ed501"></param>
		private void doLogicalControl(ED501 ed501)
		{
			//Сделано выключаемым (ранние проверки в Xsdu)
			if (beltatraCfg.Processing.UseLogicalCheckGate)
			{
				//Проверяем что нет проблемы с таблицей bik/swift
				var sbic = SwiftBic.Instance;

				// A null lookup means the BIC table has no participant for that identifier, and
				// processing stops with a named error.
				if (sbic.findUIS(ed501.EDAuthor) == null)
				{
					throw new GateSaxException(string.Format(Properties.Resource.gateEDAuthorNotFoundException, ed501.EDAuthor));
				}

				if (sbic.findUIS(ed501.ActualReceiver) == null)
				{
					throw new GateSaxException(string.Format(Properties.Resource.gateActualReceiverNotFoundException, ed501.ActualReceiver));
				}

                // int.Parse throws on a non-numeric EDNo, so that case fails with a format
                // exception rather than a GateSaxException.
                if ((int.Parse(ed501.EDNo) < EdNoRange.GetMin(SequenceType.ED01)) ||
					(int.Parse(ed501.EDNo) > EdNoRange.GetMax(SequenceType.ED01)))
                {
					throw new GateSaxException(Properties.Resource.gateIncorrectEDNo + ed501.EDNo);
                }
            }
        }

		/// <summary>
		/// Handles every queued item addressed to it in parallel. A successful item is passed to
		/// the store processor; a failed one keeps this processor as NextProcessor and is tried
		/// again on a later iteration.
		/// </summary>
		protected class OwnFormatProcessor : AQueueProcessor
		{
			private readonly AGateEd501 _gate;
			private readonly ConcurrentQueue<Ed501QueueItem> _queue;

			public OwnFormatProcessor(AGateEd501 gate, ConcurrentQueue<Ed501QueueItem> queue, AdaptiveDelay delay)
			 :base(delay)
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
					if (_queue.Count == 0) return false;

					bool hadError = false;
					bool processed = false;

					// Enumerating a ConcurrentQueue walks a snapshot without dequeuing, so items
					// addressed to other processors are only skipped.
					Parallel.ForEach(_queue, (item, state) =>
					{
						if (_cancellationToken.IsCancellationRequested) state.Break();

						if (item.NextProcessor == this)
						{
							if (_gate.processOwnFormat(item))
							{
								item.NextProcessor = _gate._storeQueueProcessor;
							}
							else
								hadError = true;

							// These flags are written from parallel threads but only ever set to
							// true, so their order does not matter.
							processed = true;
						}
					});

					error = hadError;

					return processed;
				}
				catch (Exception er)
				{
					// The exception is logged and the iteration reports an error with no work
					// done.
					logException(_gate.GateName, er);
					error = true;
					return false;
				}
			}
		}

		/// <summary>
		/// Queue item that also holds the parsed ED501 for the own-format step.
		/// </summary>
		protected class Ed501QueueItem: QueueItem
		{
			public ED501 Ed501 { get; set; }

			public Ed501QueueItem(GateMessage message, AQueueProcessor nextProcessor)
				: base(message, nextProcessor)
			{ }
		}

	}
}
