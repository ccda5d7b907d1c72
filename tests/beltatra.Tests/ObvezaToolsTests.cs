/*
 * The tests cover small helpers: the install marker file, single-instance registration, two
 * archive writers, date parsing and local-time conversion, touchFile and Comparator. NewDir makes
 * a temporary folder with a Bin subfolder because the marker is looked up from either place.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	public class ObvezaToolsTests
	{
		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "bt" + Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "Bin"));
			return dir;
		}

		[Fact]
		public void InstallMarkerWrittenFromRootIsFoundFromBin()
		{
			string root = NewDir();
			// Written from the root, with a trailing separator, and found from Bin, so both paths
			// resolve to one marker.
			new NeedInstallFile(root + Path.DirectorySeparatorChar).CreateFile("en-US");
			var fromBin = new NeedInstallFile(Path.Combine(root, "Bin"));
			Assert.True(fromBin.Exists);
			Assert.Equal("en-US", fromBin.ReadLanguage());
			fromBin.DeleteNeedInstallFile();
			Assert.False(new NeedInstallFile(root).Exists);
			// Once the marker is deleted, ReadLanguage returns an empty string instead of
			// throwing.
			Assert.Equal("", fromBin.ReadLanguage());
		}

		[Fact]
		public void SecondInstanceIsRefusedUntilTheFirstUnregisters()
		{
			// A unique name keeps the test from meeting a registration left by another process.
			string name = "bt" + Guid.NewGuid().ToString("N");
			var first = new SingleApplicationRegistrator();
			first.TryToRegister(name);
			Assert.Throws<ObvezaApplicationException>(() => new SingleApplicationRegistrator().TryToRegister(name));
			first.Unregister();
			var again = new SingleApplicationRegistrator();
			again.TryToRegister(name);
			again.Unregister();
		}

		[Fact]
		public void ArchivesHoldFilesAndFolders()
		{
			string dir = NewDir(), file = Path.Combine(dir, "a.log");
			File.WriteAllText(file, "record");
			string uarm = Path.Combine(dir, "u.zip"), plain = Path.Combine(dir, "p.zip");
			using (var zip = new UarmZip(uarm))
			{
				// The third argument is the folder inside the archive: "" keeps a.log at the top
				// and "/20240301" puts it under 20240301/ without a leading slash.
				zip.WriteFile(file, "", "");
				zip.WriteFile(file, "", "/20240301");
			}
			// A file that is not an archive already sits at the path; the result still opens as a
			// zip that holds a.log.
			File.WriteAllText(plain, "old");
			using (var zip = new Zip(plain))
				zip.AddFile(file);
			using (var a = ZipFile.OpenRead(uarm))
				Assert.Equal(new[] { "a.log", "20240301/a.log" }, a.Entries.Select(e => e.FullName));
			using (var a = ZipFile.OpenRead(plain))
				Assert.Equal("record", new StreamReader(a.GetEntry("a.log").Open()).ReadToEnd());
		}

		[Fact]
		public void DatesParseInBothFormsAndRejectOthers()
		{
			Assert.Equal(new DateTime(2024, 3, 1), Input.StrToDate("01.03.2024"));
			Assert.Equal(new DateTime(2024, 3, 1), Input.StrToDate("2024-03-01"));
			Assert.Throws<FormatException>(() => Input.StrToDate("2024/03/01"));
			// A string that is not a time comes back unchanged.
			Assert.Equal("not a time", Input.GetLocalTime("not a time"));
			// A UTC time ending in Z is converted to local time and formatted without a zone.
			Assert.Equal(new DateTime(2024, 3, 1, 9, 15, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
				Input.GetLocalTime("2024-03-01T09:15:00Z"));
		}

		[Fact]
		public void TouchFileFailsOnMissingFile()
		{
			string dir = NewDir(), file = Path.Combine(dir, "f");
			// Returns false for a missing file and true once the file exists.
			Assert.False(FileOperations.touchFile(file, true, FileShare.None, 1));
			File.WriteAllText(file, "");
			Assert.True(FileOperations.touchFile(file, true, FileShare.None, 1));
		}

		[Fact]
		public void ComparatorMatchesAnyCommonStringAndEqualHashes()
		{
			// FindAny is true when at least one string is in both arrays. CompareHash compares
			// bytes, and different lengths count as unequal.
			Assert.True(Comparator.FindAny(new[] { "1.2", "1.3" }, new[] { "1.3" }));
			Assert.False(Comparator.FindAny(new[] { "1.2" }, new[] { "1.3" }));
			Assert.True(Comparator.CompareHash(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
			Assert.False(Comparator.CompareHash(new byte[] { 1, 2 }, new byte[] { 1 }));
		}
	}
}
