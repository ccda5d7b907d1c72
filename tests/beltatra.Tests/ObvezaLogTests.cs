/*
 * The tests cover the hashed journal. They check per-day record counters and file lists, detection
 * of edited or deleted files, and two writers sharing one day. They also check the recovery flag
 * and the crash report that takes records the journal cannot hold. NewJournal gives each test a
 * fresh directory and clears the static recovery flag, which other tests set.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using obveza.Logs;
using Xunit;

namespace beltatra.Tests
{
	public class ObvezaLogTests
	{
		static HashedMainLogsDirectory NewJournal()
		{
			var dir = new HashedMainLogsDirectory(Path.Combine(Path.GetTempPath(), "btlog" + Path.GetRandomFileName()));
			LogHash.IsMELNEMEXRecoveryState = false;
			// Init returns null when the tree is consistent and returns the exception otherwise.
			Assert.Null(ObvezaLog.Init(dir, "test", "test"));
			return dir;
		}

		[Fact]
		public void DayRecordsAndHashesReadBack()
		{
			HashedMainLogsDirectory dir = NewJournal();
			ObvezaLog.Print(LogMsgTypes.Info, "act", "first");
			ObvezaLog.PrintFileName(LogMsgTypes.logError, "act", "a.xml", "second {0}", 2);
			// A Trace record is not written, which is why the day counts 2 records.
			ObvezaLog.Print(LogMsgTypes.Trace, "act", "not traced");
			string file = ObvezaLog.LogFileName;
			ObvezaLog.Done();

			LogsCounter day = dir.GetDateRecordCounters().Single();
			Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), day.Date);
			Assert.Equal(2, day.Value);
			Assert.Equal(new[] { Path.GetFileName(file) }, day.Directory.GetLogFilesFromHash());
			// The second line holds tab-separated fields: type, user, action, file name and the
			// formatted text.
			Assert.Contains("Error\t" + Environment.UserName + "\tact\ta.xml\tsecond 2", File.ReadAllLines(file)[1]);
			LogWriter.Check(file);
			// Reopening the same tree finds no mismatch and sets no error marker.
			Assert.Null(ObvezaLog.Init(dir, "test", "test"));
			Assert.False(ErrorHashFile.exists());
		}

		[Fact]
		public void ChangedRecordFailsCheck()
		{
			NewJournal();
			ObvezaLog.Print(LogMsgTypes.Info, "act", "amount 100");
			string file = ObvezaLog.LogFileName;
			ObvezaLog.Done();
			File.WriteAllText(file, File.ReadAllText(file).Replace("amount 100", "amount 900"));

			Assert.Throws<InvalidDataException>(() => LogWriter.Check(file));
			// The error hash file names the journal that failed the check.
			Assert.Contains(file, File.ReadAllText(ErrorHashFile.getAll().Single().FullFileName));
		}

		[Fact]
		public void TwoWritersOfOneDayWriteInTurn()
		{
			HashedMainLogsDirectory dir = NewJournal();
			ObvezaLog.Done();
			// Two writers interleave on one day. A count of 4 and a clean Init show that each
			// writer continued the other's chain.
			var first = new LogWriter(dir, "first");
			first.Write("one");
			var second = new LogWriter(dir, "second");
			second.Write("two");
			first.Write("three");
			second.Write("four");

			Assert.Equal(4, dir.GetDateRecordCounters().Single().Value);
			Assert.Null(ObvezaLog.Init(dir, "test", "test"));
			Assert.False(ErrorHashFile.exists());
		}

		[Fact]
		public void WriterKeptOverARepairStartsANewChain()
		{
			HashedMainLogsDirectory dir = NewJournal();
			// With the recovery flag set, deleting the day folder and the main hash does not stop
			// the next write; that write starts a new chain, which Init later accepts.
			LogHash.IsMELNEMEXRecoveryState = true;
			ObvezaLog.Print(LogMsgTypes.Info, "act", "before the repair");
			Directory.Delete(Path.GetDirectoryName(ObvezaLog.LogFileName), true);
			File.Delete(MainLogsHashFile.FileName);
			ObvezaLog.Print(LogMsgTypes.Info, "act", "after the repair");

			LogHash.IsMELNEMEXRecoveryState = false;
			Assert.Null(ObvezaLog.Init(dir, "test", "test"));
		}

		[Fact]
		public void InitOnTreeWithRemovedFileReturnsTheError()
		{
			HashedMainLogsDirectory dir = NewJournal();
			ObvezaLog.Print(LogMsgTypes.Info, "act", "kept");
			File.Delete(ObvezaLog.LogFileName);

			// The hash still lists the deleted file, so Init returns an InvalidDataException and
			// sets the error marker, yet the journal stays open.
			Exception error = ObvezaLog.Init(dir, "test", "test");
			Assert.IsType<InvalidDataException>(error);
			Assert.True(ErrorHashFile.exists());
			Assert.NotNull(ObvezaLog.LogFileName);
		}

		[Fact]
		public void WriteAfterOutsideChangeGoesToCrashReportUnlessRecovering()
		{
			HashedMainLogsDirectory dir = NewJournal();
			File.Delete(ObvezaLog.LastCrashLogFileName);
			ObvezaLog.Print(LogMsgTypes.Info, "act", "one");
			string main = MainLogsHashFile.FileName;
			// The main hash now claims 7 records for today while the day holds 1.
			File.WriteAllText(main, DateTime.Today.ToString("yyyyMMdd") + ";7");

			LogHash.IsMELNEMEXRecoveryState = true;
			ObvezaLog.Print(LogMsgTypes.Info, "act", "two");
			// Under recovery the counter follows the records actually written, giving 2 rather
			// than 7 plus one.
			Assert.Equal(2, dir.GetDateRecordCounters().Single().Value);

			File.WriteAllText(main, DateTime.Today.ToString("yyyyMMdd") + ";7");
			LogHash.IsMELNEMEXRecoveryState = false;
			// Without recovery, the write goes to the crash report, the journal closes and the
			// error marker is set.
			ObvezaLog.Print(LogMsgTypes.Info, "act", "three");
			Assert.Contains("three", File.ReadAllText(ObvezaLog.LastCrashLogFileName));
			Assert.Null(ObvezaLog.LogFileName);
			Assert.True(ErrorHashFile.exists());
		}

		[Fact]
		public void RecoveryReportWithoutInitLandsInCrashReport()
		{
			ObvezaLog.Done();
			File.Delete(ObvezaLog.LastCrashLogFileName);
			// Before Init, both the recovery report and ordinary records go to the crash report in
			// call order, written in code page 1251.
			ObvezaLog.PrintLogRecovery("Files checked: {0}", 3);
			ObvezaLog.Print(LogMsgTypes.Warning, "act", "before init");

			string[] lines = File.ReadAllLines(ObvezaLog.LastCrashLogFileName, Encoding.GetEncoding(1251));
			Assert.Contains("Files checked: 3", lines[0]);
			Assert.Contains("before init", lines[1]);
		}
	}
}
