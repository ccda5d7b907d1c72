/*
 * Shared base for gates that take incoming SWIFT MT files and turn them into ED503 messages. The
 * constructor wires two processors to one shared queue. Each QueueItem carries a NextProcessor
 * marker: the signing processor handles items that point at it and, on success, repoints them to
 * the storage processor. Subclasses supply makeSigEnvelope and the input directory. They use
 * createSwiftDocument and getUisForSwitfBic to parse and resolve SWIFT headers.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using cos.Ufebs.SWIFT;

using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Helpers;
using beltatra.Gate.SAX.Properties;

using SwiftDocument = cos.Ufebs.SWIFT.SwiftDocument;

namespace beltatra.Gate.SAX
{
	public abstract class AGateEd503 : FileRegistratorGate
	{
		protected AGateEd503(string name, GateComponentType componentType) : base(name, componentType)
		{
			// Outgoing files go to the exchange send directory; subclasses set incDir themselves.
			outDir = Directories.Exchange.Snd;

			// Both processors read the same _ed503Queue, so the stage for an item is picked by its
			// NextProcessor rather than by separate queues.
			_makeKaQueueProcessor = new Ed503Processor<QueueItem>(this, _ed503Queue, new AdaptiveDelay(100, 5));
			_storeQueueProcessor = new QueueSaver<QueueItem>(this, _ed503Queue, new AdaptiveDelay(50, 4));
		}

		public override bool initialize()
		{
			printLog(obveza.Logs.LogMsgTypes.Info, Resource.gateInputDir + incDir + (beltatraCfg.Swift.InEnabled ?
				Resource.gateDirectoryEnabled : Resource.gateDirectoryDisabled));
			printLog(obveza.Logs.LogMsgTypes.Info, Resource.gateOutputDir + outDir);

			return true;
		}

		/// <summary>
		/// Start is allowed only when SWIFT input is switched on and the input directory exists; a
		/// missing directory is logged as an error.
		/// </summary>
		public override bool IsStartEnabled()
		{
			if (beltatraCfg.Swift.InEnabled)
			{
				if (System.IO.Directory.Exists(incDir))
				{
					return true;
				}
				printLog(obveza.Logs.LogMsgTypes.Error, Resource.gateDirectoryUnaviable + incDir);
			}

			return false;
		}

		public override int start()
		{
			if (!System.IO.Directory.Exists(incDir))
			{
				printLog(obveza.Logs.LogMsgTypes.Error, Resource.gateDirectoryNotFound + incDir);
				// Return code 2 reports a missing input directory without calling the base start.
				return 2;
			}

			return base.start();
		}

		/// <summary>
		/// Loads the message stream and rejects it unless header blocks 1 and 2 are present and
		/// correct and block 2 marks an input message ("I"); each rejection throws
		/// GateSaxException.
		/// </summary>
		protected SwiftDocument createSwiftDocument(SwiftMtGateMessage swiftMtMessage)
		{
			SwiftDocument swiftDoc = new SwiftDocument();
			if (!swiftDoc.Load(swiftMtMessage.InputStream))
			{
				throw new GateSaxException(string.Format("swift: {0} {1}", swiftDoc.ErrorMsg, swiftDoc.Content));
			}

			if (swiftDoc.H1 == null)
			{
				throw new GateSaxException(string.Format(Resource.gateSwiftBlockNotFoundException, "1", swiftDoc.Content));
			}

			if (!swiftDoc.H1.IsCorrect)
			{
				throw new GateSaxException(string.Format(Resource.gateSwiftBlockIncorrectException, "1", swiftDoc.Content));
			}

			if (swiftDoc.H2 == null)
			{
				throw new GateSaxException(string.Format(Resource.gateSwiftBlockNotFoundException, "2", swiftDoc.Content));
			}

			if (!swiftDoc.H2.IsCorrect)
			{
				throw new GateSaxException(string.Format(Resource.gateSwiftBlockIncorrectException, "2", swiftDoc.Content));
			}

			if (swiftDoc.H2.IOID != "I")
			{
				throw new GateSaxException(string.Format(Resource.gateSwiftIncorrectIOException, swiftDoc.H2.ToString()));
			}
			return swiftDoc;
		}

		/// <summary>
		/// Looks up the header's 11-character code first and falls back to the 8-character one;
		/// returns null when neither is found.
		/// </summary>
		protected string getUisForSwitfBic(ASwiftBic swiftBic, ASwiftHeader header)
		{
			var info = swiftBic.find(header.LTCode11) ?? swiftBic.find(header.LTCode8);

			return info == null ? null : info.UIS;
		}

		protected readonly ConcurrentQueue<QueueItem> _ed503Queue = new ConcurrentQueue<QueueItem>();

		protected abstract bool makeSigEnvelope(QueueItem item);

		protected readonly AQueueProcessor _makeKaQueueProcessor;
		protected readonly AQueueProcessor _storeQueueProcessor;

		/// <summary>
		/// Signing stage: works only on items whose NextProcessor is this instance and does not
		/// touch other items in the queue.
		/// </summary>
		protected class Ed503Processor<TQueueItem> : AQueueProcessor
			where TQueueItem : QueueItem
		{
			public Ed503Processor(AGateEd503 gate, ConcurrentQueue<TQueueItem> queue, AdaptiveDelay delay) : base(delay)
			{
				_gate = gate;
				_queue = queue;
			}

			protected override void process()
			{
				base.process();

				// On shutdown the remaining items are drained and their message sources closed.
				while (_queue.Count > 0)
				{
					if (_queue.TryDequeue(out var item))
						item.Message.CloseSource();
				}
			}

			protected override bool processIteration(out bool error)
			{
				try
				{
					error = false;

					if (_queue.Count == 0)
						return false;

					var hadError = false;
					var processed = false;

					// Items are handled in parallel; the shared flags are only ever set to true,
					// so concurrent writes cannot undo each other.
					Parallel.ForEach(
						_queue, (item, state) =>
						{
							if (_cancellationToken.IsCancellationRequested)
								state.Break();

							if (item.NextProcessor == this)
							{
								// Success hands the item on to storage; failure leaves
								// NextProcessor unchanged and marks this pass as having an error.
								if (_gate.makeSigEnvelope(item))
									item.NextProcessor = _gate._storeQueueProcessor;
								else
									hadError = true;

								processed = true;
							}
						}
					);

					error = hadError;
					// True tells the caller that at least one item was handled in this pass.
					return processed;
				}
				catch (Exception ex)
				{
					// Any exception ends the pass as an error with no work reported.
					logException(_gate.GateName, ex);
					error = true;
					return false;
				}
			}

			private readonly AGateEd503 _gate;
			private readonly ConcurrentQueue<TQueueItem> _queue;
		}
	}
}
