using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using obveza.Tools;

namespace obveza.Logs
{
	public static class LogHash
	{
		/// <summary>While set, journal writes skip the chain checks (start, install and repair).</summary>
		public static bool IsMELNEMEXRecoveryState { get; set; }

		internal static string Next(string previous, string text)
		{
			using (SHA256 sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(previous + text)).Select(b => b.ToString("x2")));
		}
	}

	/// <summary>The journal root: one folder per day and the main hash file with the record count per day.</summary>
	public class HashedMainLogsDirectory
	{
		internal const string HashFileName = "logs.hash";
		internal const string LockFileName = "logs.lock";

		public HashedMainLogsDirectory(string logRoot)
		{
			DirectoryName = logRoot;
		}

		public string DirectoryName { get; }

		/// <summary>While one process reads or changes the hash files, the others wait.</summary>
		internal FileLock Lock()
		{
			return FileLock.Take(Path.Combine(DirectoryName, LockFileName));
		}

		public IEnumerable<LogsCounter> GetDateRecordCounters()
		{
			return ReadCounters().Select(c => new LogsCounter(new HashedDateLogsDirectory(this, c.Key), c.Key, c.Value));
		}

		internal SortedDictionary<string, int> ReadCounters()
		{
			var counters = new SortedDictionary<string, int>();
			string file = Path.Combine(DirectoryName, HashFileName);
			if (File.Exists(file))
				foreach (string[] parts in File.ReadAllLines(file).Select(l => l.Split(';')))
					counters[parts[0]] = int.Parse(parts[1]);
			return counters;
		}

		internal void WriteCounters(SortedDictionary<string, int> counters)
		{
			File.WriteAllLines(Path.Combine(DirectoryName, HashFileName), counters.Select(c => c.Key + ";" + c.Value));
		}

		/// <summary>Throws (leaving an error marker) when a day, its hash file, a count or a log file does not match.</summary>
		internal void Verify()
		{
			using (Lock())
				VerifyLocked();
		}

		void VerifyLocked()
		{
			List<LogsCounter> counters = GetDateRecordCounters().ToList();
			foreach (LogsCounter counter in counters)
			{
				HashedDateLogsDirectory day = counter.Directory;
				if (!File.Exists(day.HashName))
					throw ErrorHashFile.Leave(DirectoryName, day.HashName, "The day hash file is missing");
				Dictionary<string, (int Count, string Hash)> entries = day.ReadEntries();
				if (entries.Values.Sum(e => e.Count) != counter.Value)
					throw ErrorHashFile.Leave(DirectoryName, day.HashName, counter.Value + " records expected for " + counter.Date);
				foreach (string name in entries.Keys)
					LogWriter.Check(Path.Combine(day.FullName, name));
			}
			foreach (string dir in Directory.GetDirectories(DirectoryName, "????????"))
				if (!counters.Any(c => c.Date == Path.GetFileName(dir)))
					throw ErrorHashFile.Leave(DirectoryName, dir, "The day folder is not in " + HashFileName);
		}
	}

	/// <summary>One day's folder (yyyyMMdd) with its log files and its hash file (file;records;last hash).</summary>
	public class HashedDateLogsDirectory
	{
		public HashedDateLogsDirectory(string folderName) : this(ObvezaLog.MainLogsDirectory, folderName)
		{
		}

		internal HashedDateLogsDirectory(HashedMainLogsDirectory main, string folderName)
		{
			FullName = Path.Combine(main.DirectoryName, folderName);
		}

		public string FullName { get; }
		public string FolderName => Path.GetFileName(FullName);
		public string HashName => Path.Combine(FullName, FolderName + ".hash");

		public bool IsFolderExists()
		{
			return Directory.Exists(FullName);
		}

		/// <summary>Full paths of the log files in the folder, with the day hash file when asked.</summary>
		public string[] GetLogFiles(bool withHashFile)
		{
			string[] files = Directory.GetFiles(FullName, "*.log");
			return withHashFile ? files.Concat(new[] { HashName }).ToArray() : files;
		}

		/// <summary>Names of the log files the day hash file lists.</summary>
		public string[] GetLogFilesFromHash()
		{
			return ReadEntries().Keys.ToArray();
		}

		internal Dictionary<string, (int Count, string Hash)> ReadEntries()
		{
			var entries = new Dictionary<string, (int, string)>(StringComparer.OrdinalIgnoreCase);
			if (File.Exists(HashName))
				foreach (string[] parts in File.ReadAllLines(HashName).Select(l => l.Split(';')))
					entries[parts[0]] = (int.Parse(parts[1]), parts[2]);
			return entries;
		}

		internal void WriteEntries(Dictionary<string, (int Count, string Hash)> entries)
		{
			File.WriteAllLines(HashName, entries.Select(e => e.Key + ";" + e.Value.Count + ";" + e.Value.Hash));
		}
	}

	public class LogsCounter
	{
		internal LogsCounter(HashedDateLogsDirectory directory, string date, int value)
		{
			Directory = directory;
			Date = date;
			Value = value;
		}

		public HashedDateLogsDirectory Directory { get; }
		public string Date { get; }
		/// <summary>Records the main hash file expects for the day.</summary>
		public int Value { get; }
	}

	public static class MainLogsHashFile
	{
		public static string FileName => Path.Combine(ObvezaLog.MainLogsDirectory.DirectoryName, HashedMainLogsDirectory.HashFileName);
	}

	/// <summary>A marker left in the journal root when a check finds a damaged file; the repair archives and removes it.</summary>
	public class ErrorHashFile
	{
		ErrorHashFile(string fullFileName)
		{
			FullFileName = fullFileName;
		}

		public string FullFileName { get; }

		public static bool exists()
		{
			return getAll().Length > 0;
		}

		public static ErrorHashFile[] getAll()
		{
			string root = ObvezaLog.MainLogsDirectory?.DirectoryName;
			if (root == null || !Directory.Exists(root))
				return new ErrorHashFile[0];
			return Directory.GetFiles(root, "*.err").Select(f => new ErrorHashFile(f)).ToArray();
		}

		internal static Exception Leave(string root, string damaged, string message)
		{
			message = damaged + ": " + message;
			try
			{
				File.AppendAllText(Path.Combine(root, Path.GetFileName(damaged) + DateTime.Now.ToString(".yyyyMMddHHmmss") + ".err"), message + Environment.NewLine);
			}
			catch (Exception)
			{
			}
			return new InvalidDataException(message);
		}
	}
}
