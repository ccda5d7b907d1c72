using System;
using System.IO;
using obveza.Logs;
using beltatra.Cfg.Helpers;
using beltatra.Gate.Properties;
using beltatra.Stg;

namespace beltatra.Gate
{
	/// <summary>A message a gate takes in, with the stream of its source while open.</summary>
	public abstract class ASourceGateMessage
	{
		protected ASourceGateMessage(string gateName, bool useLog)
		{
			GateName = gateName;
			UseLog = useLog;
		}

		public string GateName { get; }

		public string Filename { get; protected set; }

		public Stream InputStream { get; protected set; }

		/// <summary>A failure while set sends the source to the error storage.</summary>
		public bool MoveToErrorStgIfError { get; set; }

		/// <summary>Journal the start and end of the processing.</summary>
		protected bool UseLog { get; }

		/// <summary>Moved to the error storage or gone: nothing more is done with it.</summary>
		internal bool Dropped { get; set; }

		public virtual void CloseSource()
		{
			InputStream?.Dispose();
			InputStream = null;
		}

		/// <summary>Closes and removes the sources once the message is stored; reportLeave journals the end.</summary>
		public void ClearSources(bool reportLeave)
		{
			ClearSources();
			if (reportLeave) this.reportLeave();
		}

		protected virtual void ClearSources()
		{
			CloseSource();
		}

		/// <summary>Journals why the message failed; a stored message also moves its file to the error storage.</summary>
		public virtual void putMessageToErr(Exception error)
		{
			CloseSource();
			Dropped = true;
		}

		public virtual void reportEnter()
		{
			if (UseLog)
				ObvezaLog.PrintFileName(LogMsgTypes.Info, GateName, Filename, string.Format(Resource.beltatraGateLogFileProcessingStarted, Filename));
		}

		public virtual void reportLeave()
		{
			if (UseLog)
				ObvezaLog.PrintFileName(LogMsgTypes.Info, GateName, Filename, Resource.gateLogFileProcessingFinished);
		}

		internal static string Reason(Exception error)
		{
			return error.InnerException == null ? error.Message : error.Message + ": " + error.InnerException.Message;
		}
	}

	/// <summary>A message whose source is a file.</summary>
	public class StoredSourceMessage : ASourceGateMessage
	{
		public StoredSourceMessage(string gateName, string fullFilename, bool useLog)
			: base(gateName, useLog)
		{
			FullFilename = fullFilename;
			Filename = Path.GetFileName(fullFilename);
		}

		public string FullFilename { get; }

		/// <summary>Opens the file for reading (again from its start when open already).</summary>
		internal void Open()
		{
			if (InputStream == null)
				InputStream = new FileStream(FullFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
			else
				InputStream.Position = 0;
		}

		public void DeleteSourceFile()
		{
			File.Delete(FullFilename);
		}

		protected override void ClearSources()
		{
			CloseSource();
			DeleteSourceFile();
		}

		/// <summary>The file goes into the error storage (FileName, Reason) and out of the input folder.</summary>
		public override void putMessageToErr(Exception error)
		{
			base.putMessageToErr(error);
			string reason = Reason(error);
			var attributes = new StorageAttributes { FileName = Filename };
			attributes[StorageAttribute.Reason] = reason;
			string id = File.Exists(FullFilename)
				? BeltatraStg.Storages.Error.Insert(FullFilename, attributes)
				: BeltatraStg.Storages.Error.Insert(new byte[0], attributes);
			DeleteSourceFile();
			ObvezaLog.PrintFileName(LogMsgTypes.Error, GateName, Filename, string.Format(Resource.gateMovedToErrorStorage, id, reason));
		}
	}

	public class GateMessage : StoredSourceMessage
	{
		public GateMessage(string gateName, string fullFilename, bool useLog)
			: base(gateName, fullFilename, useLog)
		{
		}
	}

	/// <summary>A UFEBS file; its schema check writes its errors to LogFilename.</summary>
	public class UfebsGateMessage : GateMessage
	{
		public UfebsGateMessage(string gateName, string fullFilename, bool useLog)
			: base(gateName, fullFilename, useLog)
		{
		}

		public string LogFilename => Path.Combine(Directories.Common.Tmp, Filename + ".log");
	}
}
