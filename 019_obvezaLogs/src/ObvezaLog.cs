using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace obveza.Logs
{
	public enum LogMsgTypes
	{
		Info, Warning, Error, Debug, Trace, Alert, Common, Detailed, Message,
		// other spellings of the same kinds
		logInfo = Info, logInfoEvent = Info,
		logWarning = Warning,
		Err = Error, logError = Error,
		DLV2 = Detailed
	}

	/// <summary>What the journal also sends to the system event log (from the configuration).</summary>
	public class ObvezaLogsConfig
	{
		public bool UseEventLog { get; set; }
	}

	/// <summary>
	/// The workstation journal. Records go into the hashed tree under MainLogsDirectory; while the journal
	/// is not open (before Init, after Done or after a failed write) they go into the crash report.
	/// </summary>
	public static class ObvezaLog
	{
		static readonly object sync = new object();
		static readonly string[] kinds = { "Info", "Warning", "Error", "Debug", "Trace", "Alert", "Common", "Detailed", "Message" };
		static LogWriter writer;
		static string application, eventSource;
		static ObvezaLogsConfig systemLogs;

		public static HashedMainLogsDirectory MainLogsDirectory { get; private set; }
		/// <summary>Debug, Trace and Detailed records are written only while set.</summary>
		public static bool UseTrace { get; set; }
		public static string LogFileName => writer?.FileName;
		/// <summary>One crash report per account: the temp folder may be shared by all accounts.</summary>
		public static string LastCrashLogFileName { get; } = Path.Combine(Path.GetTempPath(), "obvezaLogCrash." + Environment.UserName + ".txt");

		/// <summary>Checks the tree and opens a new log file; returns the error instead of throwing.</summary>
		public static Exception Init(HashedMainLogsDirectory dir, string app, string eventSrc)
		{
			lock (sync)
			{
				writer = null;
				MainLogsDirectory = dir;
				application = app;
				eventSource = eventSrc;
				Exception error = null;
				try
				{
					Directory.CreateDirectory(dir.DirectoryName);
					dir.Verify();
				}
				catch (Exception ex)
				{
					error = ex;
				}
				try
				{
					writer = new LogWriter(dir, app);
				}
				catch (Exception ex)
				{
					return ex;
				}
				return error;
			}
		}

		public static void initLogRecovery(HashedMainLogsDirectory dir)
		{
			lock (sync)
			{
				writer = null;
				MainLogsDirectory = dir;
			}
		}

		public static void initSystemLogs(ObvezaLogsConfig config)
		{
			systemLogs = config;
		}

		public static void Done()
		{
			lock (sync)
			{
				writer = null;
				systemLogs = null;
			}
		}

		public static void Print(LogMsgTypes type, string action, string msg)
		{
			Write(type, action, "", msg);
		}

		public static void PrintArgs(LogMsgTypes type, string action, string fmt, params object[] args)
		{
			Write(type, action, "", Format(fmt, args));
		}

		public static void PrintFileName(LogMsgTypes type, string action, string file, string fmt, params object[] args)
		{
			Write(type, action, file, Format(fmt, args));
		}

		/// <summary>The log recovery report goes into the crash report, whether the journal is open or not.</summary>
		public static void PrintLogRecovery(string fmt, params object[] args)
		{
			Crash(Record("LogRecovery", "", "", Format(fmt, args)));
		}

		static string Format(string fmt, object[] args)
		{
			return args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
		}

		static string Record(string kind, string action, string file, string msg)
		{
			return string.Join("\t", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff"), kind, Environment.UserName, action, file, msg)
				.Replace("\r", "").Replace("\n", " | ");
		}

		static void Write(LogMsgTypes type, string action, string file, string msg)
		{
			if (!UseTrace && (type == LogMsgTypes.Debug || type == LogMsgTypes.Trace || type == LogMsgTypes.Detailed))
				return;
			string text = Record(kinds[(int)type], action, file, msg);
			lock (sync)
			{
				try
				{
					if (writer == null)
					{
						Crash(text);
						return;
					}
					if (!writer.IsToday)
						writer = new LogWriter(MainLogsDirectory, application);
					writer.Write(text);
				}
				catch (Exception ex)
				{
					writer = null;
					Crash(text);
					Crash(Record(kinds[(int)LogMsgTypes.Error], "ObvezaLog", LastCrashLogFileName, ex.Message));
				}
			}
			if (systemLogs != null && systemLogs.UseEventLog && (type == LogMsgTypes.Error || type == LogMsgTypes.Alert))
			{
				try
				{
					EventLog.WriteEntry(eventSource, text, type == LogMsgTypes.Error ? EventLogEntryType.Error : EventLogEntryType.Warning);
				}
				catch (Exception)
				{
				}
			}
		}

		static void Crash(string text)
		{
			try
			{
				File.AppendAllText(LastCrashLogFileName, text + Environment.NewLine, Encoding.GetEncoding(1251));
			}
			catch (Exception)
			{
			}
		}
	}
}
