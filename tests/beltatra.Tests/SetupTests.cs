using System;
using System.IO;
using _beltatraSetup;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	public class SetupTests
	{
		// The installer runs the msiexec stand-in from PATH; it and the msi.dll stand-in (libmsi.so beside
		// beltatraSetup.exe, also beside xunit's shadow copy) share a fresh state file. Returns a fresh
		// temporary folder.
		static string NewRoot()
		{
			string msi = Path.Combine(Path.GetDirectoryName(typeof(ConsoleInstaller).Assembly.Location), "libmsi.so");
			if (!File.Exists(msi))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libmsi.so"), msi);
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/WindowsInstaller"));
			Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			string root = Path.Combine(Path.GetTempPath(), "bt" + Path.GetRandomFileName());
			Environment.SetEnvironmentVariable("MSI_STATE", Path.Combine(root, "msi", "products"));
			return root;
		}

		// The key file is one the package holds in every build (beltatra.exe joins it once 009 compiles).
		static ConsoleInstaller NewInstaller() => new ConsoleInstaller("OBVEZA-BELTATRA", "obvezaTools.dll");

		[Fact]
		public void ConsoleInstallLaysOutTheTreeAndLeavesTheMarkerForBin()
		{
			string dir = Path.Combine(NewRoot(), "beltatra");
			Assert.Throws<ArgumentException>(() => NewInstaller().Run(dir + "|"));
			NewInstaller().Run(dir);
			Assert.True(File.Exists(Path.Combine(dir, "Bin", "obvezaTools.dll")));
			Assert.True(Directory.Exists(Path.Combine(dir, "Exg", "swift", "clisb")));
			Assert.True(Directory.Exists(Path.Combine(dir, "Stg", "usr")));
			Assert.Equal(16, new FileInfo(Path.Combine(dir, "Cfg", "Data", "id")).Length);
			Assert.True(new NeedInstallFile(Path.Combine(dir, "Bin")).Exists);
		}

		[Fact]
		public void PreviousInstallationIsFoundAndRemoved()
		{
			string root = NewRoot(), first = Path.Combine(root, "old"), second = Path.Combine(root, "new");
			NewInstaller().Run(first);
			ConsoleInstaller installer = NewInstaller();
			Assert.Equal(first, installer.findLastInstallation("OBVEZA-BELTATRA", "obvezaTools.dll"));
			installer.Run(second);
			Assert.False(File.Exists(Path.Combine(first, "Bin", "obvezaTools.dll")));
			Assert.Equal(second, NewInstaller().findLastInstallation("OBVEZA-BELTATRA", "obvezaTools.dll"));
		}
	}
}
