using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using obveza.Logs;
using obveza.Ufebs;
using beltatra.Common.Tools;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.Properties;

namespace beltatra.Gate
{
	public enum GateComponentType
	{
		AgentGate,
		OwnFormatGate,
		Ed501Gate,
		SAXSwift,
		SwiftMtInGate,
		Swift,
		gctServiceOfficeEd506,
		gctServiceOfficeEd514
	}

	public class GateStatus
	{
		/// <summary>Set from start() until done(); files met while it is off are left in the input folder.</summary>
		public bool Inited { get; internal set; }
	}

	/// <summary>
	/// A gate over an input folder: the registrar hands each new file to registerFile, which makes a
	/// message (createIncomeGateMessage) and queues it (registerMessage); the QueueProcessors then take
	/// it stage by stage, and a failed file goes to the error storage with its reason in the journal.
	/// </summary>
	public abstract class FileRegistratorGate
	{
		private readonly object _sync = new object();
		private CancellationTokenSource _cancellationSource;

		protected string incDir;
		protected string outDir;
		protected AFileQueueRegistrator _fileRegistrator;
		protected bool _isNeedValidation;

		protected FileRegistratorGate(string name, GateComponentType componentType)
		{
			GateName = name;
			ComponentType = componentType;
		}

		public string GateName { get; }

		public GateComponentType ComponentType { get; }

		public GateStatus Status { get; } = new GateStatus();

		protected AQueueProcessor[] QueueProcessors { get; set; }

		/// <summary>A stored message to be handed on to the exchange (sender is the gate).</summary>
		public event EventHandler<MessageProcessingData> OnOutMessage;

		protected virtual bool UseLog => true;

		public abstract bool initialize();

		public abstract bool IsStartEnabled();

		protected abstract void registerMessage(GateMessage message);

		protected abstract void storeMessage(AProcessedMessage processedMessage, ASourceGateMessage message);

		protected virtual GateMessage createIncomeGateMessage(QueueFileInfo queueFileInfo)
		{
			return new GateMessage(GateName, queueFileInfo.FullName, UseLog);
		}

		/// <summary>Default handling of a failed message: to the error storage while MoveToErrorStgIfError is set.</summary>
		protected virtual bool performErrorExtension(Exception error, ASourceGateMessage message)
		{
			if (!message.MoveToErrorStgIfError) return false;
			message.putMessageToErr(error);
			return true;
		}

		/// <summary>Called when the handling of a message itself failed; the message stays queued.</summary>
		protected virtual void performFatalError(string errorMessage)
		{
			printLog(LogMsgTypes.Alert, string.Format(Resource.gateFatalError, errorMessage));
		}

		/// <summary>Starts the processors and the registrar on incDir; 0 or the registrar's error code.</summary>
		public virtual int start()
		{
			_cancellationSource = new CancellationTokenSource();
			Status.Inited = true;
			foreach (var processor in QueueProcessors) processor.Start(_cancellationSource.Token);

			int result = _fileRegistrator.Start(incDir);
			if (result != AFileRegistrator.E_SUCCESS)
			{
				printLog(LogMsgTypes.Error, _fileRegistrator.ErrorText);
				done();
				return result;
			}
			printLog(LogMsgTypes.Info, Resource.gateStarted + incDir);
			return result;
		}

		/// <summary>Stops the registrar and the processors; may be called from a processor, and more than once.</summary>
		public void done()
		{
			lock (_sync)
			{
				if (!Status.Inited) return;
				Status.Inited = false;
			}
			_fileRegistrator.Done();
			_cancellationSource.Cancel();
			foreach (var processor in QueueProcessors) processor.Stop();
			printLog(LogMsgTypes.Info, Resource.gateStopped);
		}

		protected void registerFile(QueueFileInfo fi)
		{
			if (!string.IsNullOrEmpty(fi.FullName))
			{
				var message = createIncomeGateMessage(fi);
				if (message != null) registerMessage(message);
			}
			// The file stays on disk: the gate deletes it once stored or moves it to the error storage.
			fi.Dequeue = true;
		}

		protected void printLog(LogMsgTypes type, string text)
		{
			ObvezaLog.Print(type, GateName, text);
		}

		protected void printLogFileName(LogMsgTypes type, string file, string text)
		{
			ObvezaLog.PrintFileName(type, GateName, file, text);
		}

		/// <summary>Runs one processing step; an error escaping it is fatal for the step and gives false.</summary>
		protected bool doProcessingStateArea(Func<bool> action)
		{
			try
			{
				return action();
			}
			catch (Exception e)
			{
				printLog(LogMsgTypes.Error, e.ToString());
				performFatalError(e.Message);
				return false;
			}
		}

		/// <summary>Opens the message's file; false while it cannot be read yet (tried again later).</summary>
		protected bool openMessageSource(ASourceGateMessage message)
		{
			var stored = message as StoredSourceMessage;
			if (stored == null) return true;
			try
			{
				stored.Open();
				return true;
			}
			catch (FileNotFoundException)
			{
				printLogFileName(LogMsgTypes.Warning, message.Filename, Resource.gateFileVanished);
				message.Dropped = true;
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		protected void enter(ASourceGateMessage message)
		{
			message.reportEnter();
		}

		/// <summary>
		/// Runs the action on the message; a failure is journaled and handed to performErrorExtension,
		/// whose answer (handled or not) is returned. A dropped message is not processed again.
		/// </summary>
		protected bool processGateMessage(ASourceGateMessage message, System.Action action)
		{
			if (message.Dropped) return true;
			try
			{
				action();
				return true;
			}
			catch (Exception e)
			{
				printLogFileName(LogMsgTypes.Error, message.Filename, ASourceGateMessage.Reason(e));
				return performErrorExtension(e, message);
			}
		}

		protected void InvokeOnOutMessage(MessageProcessingData processingData)
		{
			OnOutMessage?.Invoke(this, processingData);
		}

		/// <summary>Schema check of the file while validation is on; errors are written to logFilename.</summary>
		protected void validate(string fullFilename, string logFilename)
		{
			if (_isNeedValidation)
				BeltatraVal.validateFile(fullFilename, logFilename, true);
		}

		/// <summary>The saver's step: a message with nothing to store (dropped, skipped) is only closed.</summary>
		internal bool store(QueueItem item)
		{
			if (item.ProcessedMessage == null || item.Message.Dropped)
			{
				item.Message.CloseSource();
				return true;
			}
			return doProcessingStateArea(() => processGateMessage(item.Message, () => storeMessage(item.ProcessedMessage, item.Message)));
		}

		/// <summary>A message in a gate's queue; NextProcessor is the stage that takes it next.</summary>
		public class QueueItem
		{
			private volatile AQueueProcessor _nextProcessor;

			public QueueItem(GateMessage message, AQueueProcessor nextProcessor)
			{
				Message = message;
				_nextProcessor = nextProcessor;
			}

			public GateMessage Message { get; }

			public AQueueProcessor NextProcessor
			{
				get { return _nextProcessor; }
				set { _nextProcessor = value; }
			}

			public AProcessedMessage ProcessedMessage { get; set; }
		}

		/// <summary>The references (author, date, number) of the documents in process, so a copy arriving meanwhile is refused.</summary>
		public class EdRefIdDuplicatesChecker
		{
			private readonly HashSet<string> _inProcess = new HashSet<string>();

			/// <summary>False when the reference is already in process.</summary>
			public bool Register(EDRefID edRefId)
			{
				lock (_inProcess) return _inProcess.Add(key(edRefId));
			}

			public void Unregister(EDRefID edRefId)
			{
				lock (_inProcess) _inProcess.Remove(key(edRefId));
			}

			private static string key(EDRefID edRefId)
			{
				return edRefId.EDAuthor + "\n" + edRefId.EDDate + "\n" + edRefId.EDNo;
			}
		}
	}
}
