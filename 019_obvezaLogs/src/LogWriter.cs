using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace obveza.Logs
{
	/// <summary>
	/// One log file of a session. Each line is "hash TAB record", the hash chaining over the file's records;
	/// the day hash file keeps each file's record count and last hash, the main hash file the day's count.
	/// </summary>
	public sealed class LogWriter
	{
		const int HashLength = 64;
		static readonly Encoding utf8 = new UTF8Encoding(false);

		readonly HashedMainLogsDirectory main;
		readonly HashedDateLogsDirectory day;
		readonly string name;
		int count;
		string last = "";
		long length;

		internal LogWriter(HashedMainLogsDirectory main, string app)
		{
			this.main = main;
			day = new HashedDateLogsDirectory(main, DateTime.Today.ToString("yyyyMMdd"));
			name = app + DateTime.Now.ToString("_HHmmssfff") + ".log";
		}

		internal string FileName => Path.Combine(day.FullName, name);
		internal bool IsToday => day.FolderName == DateTime.Today.ToString("yyyyMMdd");

		/// <summary>Several processes may write one day: each keeps its own file, and the hash files change under the journal lock.</summary>
		internal void Write(string text)
		{
			using (main.Lock())
			{
				Directory.CreateDirectory(day.FullName);
				Dictionary<string, (int Count, string Hash)> entries = day.ReadEntries();
				SortedDictionary<string, int> counters = main.ReadCounters();
				if (LogHash.IsMELNEMEXRecoveryState && !File.Exists(FileName))
				{
					// the repair renewed the journal under this writer: a new chain
					count = 0;
					last = "";
					length = 0;
				}
				else if (!LogHash.IsMELNEMEXRecoveryState)
				{
					entries.TryGetValue(name, out (int Count, string Hash) entry);
					counters.TryGetValue(day.FolderName, out int stored);
					long onDisk = File.Exists(FileName) ? new FileInfo(FileName).Length : 0;
					if (entry.Count != count || (entry.Hash ?? "") != last || stored != entries.Values.Sum(e => e.Count) || onDisk != length)
						throw ErrorHashFile.Leave(main.DirectoryName, FileName, "The journal was changed outside the program");
				}
				string hash = LogHash.Next(last, text);
				string line = hash + "\t" + text + Environment.NewLine;
				File.AppendAllText(FileName, line, utf8);
				length += utf8.GetByteCount(line);
				last = hash;
				count++;
				entries[name] = (count, last);
				day.WriteEntries(entries);
				counters[day.FolderName] = entries.Values.Sum(e => e.Count);
				main.WriteCounters(counters);
			}
		}

		/// <summary>Throws, leaving an error marker, when the file is missing, unlisted or does not match its hashes.</summary>
		public static void Check(string file)
		{
			string full = Path.GetFullPath(file);
			string root = Path.GetDirectoryName(Path.GetDirectoryName(full));
			var journal = new HashedMainLogsDirectory(root);
			using (journal.Lock())
				Check(root, full, new HashedDateLogsDirectory(journal, Path.GetFileName(Path.GetDirectoryName(full))));
		}

		static void Check(string root, string full, HashedDateLogsDirectory fileDay)
		{
			if (!fileDay.ReadEntries().TryGetValue(Path.GetFileName(full), out (int Count, string Hash) entry))
				throw ErrorHashFile.Leave(root, full, "The file is not listed in " + fileDay.HashName);
			if (!File.Exists(full))
				throw ErrorHashFile.Leave(root, full, "The file is missing");
			string last = "";
			int n = 0;
			foreach (string line in File.ReadAllLines(full, utf8))
			{
				n++;
				if (line.Length <= HashLength || line[HashLength] != '\t'
					|| line.Substring(0, HashLength) != (last = LogHash.Next(last, line.Substring(HashLength + 1))))
					throw ErrorHashFile.Leave(root, full, "Record " + n + " does not match its hash");
			}
			if (n != entry.Count || last != entry.Hash)
				throw ErrorHashFile.Leave(root, full, entry.Count + " records expected, " + n + " found");
		}
	}
}
