/*
 * Shared base for gates that turn SWIFT MX input into ED514 envelopes. It checks the input
 * directory, validates file names, parses MX documents and resolves BICs to UIS codes. Outgoing
 * ED514 items pass through one shared queue, _ed514Queue, which is served by two processors. The
 * NextProcessor field on each QueueItem says which stage owns it. Ed514Processor signs the items
 * addressed to it and readdresses them to the store processor. Subclasses supply makeSigEnvelope
 * and fill the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using obveza.Logs;
using obveza.Ufebs;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.Formatters;
using beltatra.Common.Tools.ValidationErrors;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

namespace beltatra.Gate.SAX
{
	public abstract class AGateEd514 : FileRegistratorGate
	{
		/// <summary>
		/// Signing stage; an item reaches it when the item's NextProcessor is set to this instance.
		/// </summary>
		protected readonly AQueueProcessor _makeKaQueueProcessor;
		protected readonly AQueueProcessor _storeQueueProcessor;
		/// <summary>
		/// Both processors read this same queue, and the NextProcessor field on each item decides
		/// which stage handles it, not separate queues.
		/// </summary>
		protected readonly ConcurrentQueue<QueueItem> _ed514Queue = new ConcurrentQueue<QueueItem>();

		protected AGateEd514(string name, GateComponentType componentType) : base(name, componentType)
		{
			outDir = Cfg.Helpers.Directories.Exchange.Snd;

			_makeKaQueueProcessor = new Ed514Processor<QueueItem>(this, _ed514Queue, new AdaptiveDelay(100, 5));
			_storeQueueProcessor = new QueueSaver<QueueItem>(this, _ed514Queue, new AdaptiveDelay(50, 4));
		}

		public override bool initialize()
		{
			// входной каталог
			printLog(LogMsgTypes.Info, Resource.gateInputDir + incDir + (beltatraCfg.SwiftMx.InEnabled ? Resource.gateDirectoryEnabled : Resource.gateDirectoryDisabled));
			printLog(LogMsgTypes.Info, Resource.gateOutputDir + outDir);
			return true;
		}

		/// <summary>
		/// запускать ли модуль
		/// </summary>
		public override bool IsStartEnabled()
		{
			// Returns true only when input is enabled and the directory exists. A disabled input
			// returns false without logging, while a missing directory logs an error first.
			if (beltatraCfg.SwiftMx.InEnabled)
			{
				if (Directory.Exists(incDir))
				{
					return true;
				}
				printLog(LogMsgTypes.Error, Resource.gateDirectoryUnaviable + incDir);
			}

			return false;
		}

		protected void ValidateSwiftMxFilename(string filename)
		{
			var errors = new List<string>();
			// Path.GetExtension keeps the leading dot and the comparison is ordinal, so only the
			// exact upper-case ".ED514" passes.
			if (Path.GetExtension(filename) != ".ED514")
			{
				errors.Add(Resource.gateServiceOfficeSwiftMxFilenameExtension);
			}

			// The name must split on '#' into four fields: a yyyyMMdd date, an 11-character
			// sender, an 11-character recipient and a numeric message number. With only two '#'
			// the split gives three parts, so only the separator error is recorded and the field
			// checks are skipped.
			string[] parts = Path.GetFileNameWithoutExtension(filename).Split('#');
			if (parts.Length != 4)
			{
				errors.Add(Resource.gateSwiftMxFileNameSeparators);
			}
			else
			{
				DateTime dateTime;
				if (!DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
				{
					errors.Add(string.Format(Resource.gateIsoDateFormat, parts[0]));
				}

				if (parts[1].Length != 11)
				{
					errors.Add(Resource.gateIsoUcSenderlength);
				}

				if (parts[2].Length != 11)
				{
					errors.Add(Resource.gateIsoUcRecipientlength);
				}

				// Fails for non-numeric text and for a number outside the configured SwiftMx EdNo
				// range; both bounds are inclusive.
				if (!long.TryParse(parts[3], out var outNumber) ||
					outNumber < Cfg.Helpers.EdNoRange.GetMin(Cfg.EnumTypes.SequenceType.SwiftMx) ||
					outNumber > Cfg.Helpers.EdNoRange.GetMax(Cfg.EnumTypes.SequenceType.SwiftMx))
				{
					errors.Add(Resource.gateIsoMessageNumber);
				}
			}

			// All problems are collected first, so one exception reports every error at once.
			CheckErrorMessages(errors, filename);
		}

		private void CheckErrorMessages(List<string> errorMessages, string filename)
		{
			if (errorMessages.Count == 0)
			{
				return;
			}
			// Messages are joined with "; ", so two errors e1 and e2 give "prefix: name (e1; e2)".
			var errors = string.Join("; ", errorMessages.ToArray());
			throw new GateSaxException(Resource.gateSwiftMxIncorrectFilename + ": " + filename + " (" + errors + ")");
		}

		/// <summary>
		/// запуск обработки сообщений
		/// </summary>
		public override int start()
		{
			// The directory is checked again here; when it is missing, the error is logged and 2
			// is returned without starting the base gate.
			if (!Directory.Exists(incDir))
			{
				printLog(LogMsgTypes.Error, Resource.gateDirectoryNotFound + incDir);
				return 2;
			}
			
			return base.start();
		}
		
		/// <summary>
		/// Обработка swift mx сообщения
		/// </summary>
		/// <param name="swiftsMtMessage">swift mx сообщение</param>
		/// <returns>Документ swift mx</returns>
		protected SwiftMxDocument createSwiftMxDocument(SwiftMxGateMessage swiftsMtMessage)
		{
			var swiftDocument = new SwiftMxDocument();
			// Load reports failure through its return value, and the exception then carries the
			// parser's message and the Base64 form of the document.
			if (!swiftDocument.Load(swiftsMtMessage.InputStream))
			{
				throw new GateSaxException($"swift mx: {swiftDocument.ErrorMsg} {swiftDocument.Base64Document}");
			}
			return swiftDocument;
		}

		/// <summary>
		/// Получить УИС по BICв
		/// </summary>
		/// <param name="swiftBic">Данные справочника BICв</param>
		/// <param name="bic">Проверяемый BICв</param>
		protected string getUisForSwitfBic(ASwiftBic swiftBic, string bic)
		{
			// Returns null when the BIC is not found, which leaves the caller to choose the error.
			var found = swiftBic.find(bic);
			if (found == null)
			{
				return null;
			}

			return found.UIS;
		}

		protected class Ed514Processor<TQueueItem> : AQueueProcessor
			where TQueueItem : QueueItem
		{
			private readonly AGateEd514 _gate;
			private readonly ConcurrentQueue<TQueueItem> _queue;

			public Ed514Processor(AGateEd514 gate, ConcurrentQueue<TQueueItem> queue, AdaptiveDelay delay) : base(delay)
			{
				_gate = gate;
				_queue = queue;
			}

			protected override void process()
			{
				// After the base processing loop returns, any items still queued are dequeued and
				// their message sources are closed.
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
				try
				{
					if (_queue.Count == 0)
					{
						error = false;
						return false;
					}

					bool hadError = false, processed = false;
					// Items are not dequeued here. They stay in the queue and are only
					// readdressed, so the store processor picks them up from the same queue.
					Parallel.ForEach(_queue, (item, state) =>
					{
						// Break does not leave this body, so the current item is still handled.
						if (_cancellationToken.IsCancellationRequested)
						{
							state.Break();
						}

						if (item.NextProcessor == this)
						{
							// A failed envelope leaves NextProcessor unchanged, so the item stays
							// with this stage and the iteration reports an error.
							if (_gate.makeSigEnvelope(item))
							{
								item.NextProcessor = _gate._storeQueueProcessor;
							}
							else
							{
								hadError = true;
							}

							processed = true;
						}
					});

					error = hadError;
					// Returns true when at least one item belonged to this stage, whether or not
					// it succeeded.
					return processed;
				}
				catch (Exception e)
				{
					// Exceptions are logged and reported as an error with nothing processed.
					logException(_gate.GateName, e);
				}
				error = true;
				return false;
			}
		}

		/// <summary>
		/// Builds the signature envelope for one item; a true result moves the item on to the store
		/// stage.
		/// </summary>
		protected abstract bool makeSigEnvelope(QueueItem item);
	}
}
