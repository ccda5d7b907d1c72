/*
 * The tests exercise the maintenance routines of MELNEMEXForm on a fresh temporary root. These
 * routines archive and clear storage records up to a date, clear exchange folders by file time,
 * and back up and restart a damaged journal. One test checks that the dialog parameter line of
 * DlgPrm reads and writes back. Dispose closes the journal before deleting the root so no journal
 * file is held open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using beltatra.MELNEMEX;
using beltatra.Stg;
using beltatra.Stg.File;
using obveza.Logs;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	public class MelnemexTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own root.
		/// </summary>
		private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "btmel" + Path.GetRandomFileName())).FullName;

		public void Dispose()
		{
			ObvezaLog.Done();
			Directory.Delete(_root, true);
		}

		private static string[] Entries(string zipFileName)
		{
			// Names are sorted ordinally so the comparisons do not depend on the order of entries
			// in the archive.
			using (ZipArchive zip = ZipFile.OpenRead(zipFileName))
				return zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void DlgPrmLineRoundTrips()
		{
			var prm = new DlgPrm();
			// The fields map 0 to ASK, 2 to NEVER, 1 to ALWAYS and 1 to true.
			prm.setPrm("0#2#1#1");
			Assert.Equal(new object[] { BackupMode.ASK, BackupMode.NEVER, BackupMode.ALWAYS, true },
				new object[] { prm.archStgMode, prm.clearStgMode, prm.clearDirMode, prm.synchro });
			Assert.Equal("0#2#1#1", prm.ToString());
			// A line with two fields resets all four fields, so the line written back is all
			// zeros.
			prm.setPrm("2#2");
			Assert.Equal("0#0#0#0", prm.ToString());
		}

		[Fact]
		public void StorageIsArchivedAndClearedUpToTheDate()
		{
			var stg = new StorageFile(new StorageDescription { NickName = "acp", Directory = Path.Combine(_root, "acp"), EnglishName = "acp" });
			stg.Init();
			// With the cut-off date 2024-03-03, the first two records fall before it and the third
			// after it.
			string[] ids = new[] { "2024-03-01", "2024-03-02", "2024-03-05" }
				.Select(d => stg.Insert(new byte[] { 1 }, new StorageAttributes { EDDate = d, EDNo = "1" })).ToArray();
			var date = new DateTime(2024, 3, 3);
			string zipFileName = Path.Combine(_root, "stg.zip");

			using (var zip = new UarmZip(zipFileName))
				Assert.Equal(2, MELNEMEXForm.ArchiveStorage(stg, date, zip));
			Assert.Equal(new[] { "acp/acp00000001.dat", "acp/acp00000002.dat" }, Entries(zipFileName));

			Assert.Equal(2, MELNEMEXForm.ClearStorage(stg, date));
			Assert.Equal(new[] { ids[2] }, stg.Find(null));
			// Only the index, its lock and the data file of the third record remain.
			Assert.Equal(new[] { "acp.rec", "acp.rec.lock", "acp00000003.dat" }, Directory.GetFiles(stg.Directory).Select(Path.GetFileName).OrderBy(n => n));
		}

		[Fact]
		public void ClearingAFolderRemovesOnlyOlderFiles()
		{
			string snd = Directory.CreateDirectory(Path.Combine(_root, "Exg", "snd")).FullName;
			File.WriteAllText(Path.Combine(snd, "old.xml"), "");
			File.SetLastWriteTime(Path.Combine(snd, "old.xml"), new DateTime(2024, 3, 1));
			File.WriteAllText(Path.Combine(snd, "new.xml"), "");

			// The subfolder snd is cleared too. old.xml, dated 2024-03-01, is before today's
			// midnight, while new.xml, written now, is not.
			Assert.Equal(1, MELNEMEXForm.ClearFolder(Path.Combine(_root, "Exg"), DateTime.Today));
			Assert.Equal(new[] { "new.xml" }, Directory.GetFiles(snd).Select(Path.GetFileName));
		}

		[Fact]
		public void DamagedJournalIsArchivedAndStartedAnew()
		{
			var root = new DirectoryInfo(Path.Combine(_root, "Log"));
			// The recovery flag is static, so it is reset before Init so that this test starts in
			// the normal state.
			LogHash.IsMELNEMEXRecoveryState = false;
			Assert.Null(ObvezaLog.Init(new HashedMainLogsDirectory(root.FullName), "test", "test"));
			ObvezaLog.Print(LogMsgTypes.Info, "act", "amount 100");
			string log = ObvezaLog.LogFileName;
			// Changing one record's text makes its hash mismatch, which Check reports by throwing.
			File.WriteAllText(log, File.ReadAllText(log).Replace("amount 100", "amount 900"));
			Assert.Throws<InvalidDataException>(() => LogWriter.Check(log));
			ObvezaLog.PrintLogRecovery("check report");
			string day = DateTime.Today.ToString("yyyyMMdd");
			DirectoryInfo[] dirs = root.GetDirectories("????????");

			MELNEMEXForm.BackupLog(Path.Combine(_root, "log.zip"), root, dirs);
			string[] entries = Entries(Path.Combine(_root, "log.zip"));
			// Ordinal order puts "Log/..." between the day folder and "logs.hash". That third
			// entry is the journal under its own name with a suffix, so it is checked only by
			// prefix.
			Assert.Equal(new[] { day + "/" + day + ".hash", day + "/" + Path.GetFileName(log), "logs.hash" }, entries.Where((e, i) => i != 2));
			Assert.StartsWith("Log/" + Path.GetFileName(log), entries[2]);

			// Clearing removes the error marker and the crash report, carries the recovery report
			// into the new journal, and leaves a tree that Init accepts.
			MELNEMEXForm.ClearLog(root, dirs);
			Assert.False(ErrorHashFile.exists());
			Assert.False(File.Exists(ObvezaLog.LastCrashLogFileName));
			Assert.Contains("check report", File.ReadAllText(ObvezaLog.LogFileName));
			Assert.Null(ObvezaLog.Init(new HashedMainLogsDirectory(root.FullName), "test", "test"));
		}
	}
}
