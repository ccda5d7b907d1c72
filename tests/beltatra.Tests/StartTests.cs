/*
 * Writes one record to a log under a fresh root, deletes the log file after the log is closed, and
 * expects BeltatraCore.CheckLog to return true for that journal.
 */
using System.IO;
using beltatra.Cfg.Helpers;
using obveza.Logs;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class StartTests
	{
		[Fact]
		public void CheckLogAsksRepairOfADamagedJournal()
		{
			Directories.Root = Path.Combine(Path.GetTempPath(), "btstart" + Path.GetRandomFileName());
			// Init returns null when it succeeds. The log file name is read before Done closes the
			// log.
			Assert.Null(ObvezaLog.Init(new HashedMainLogsDirectory(Directories.Common.Log), "beltatra", "beltatra"));
			ObvezaLog.Print(LogMsgTypes.Info, "test", "first record");
			string file = ObvezaLog.LogFileName;
			ObvezaLog.Done();

			File.Delete(file);
			Assert.True(BeltatraCore.CheckLog());
		}
	}
}
