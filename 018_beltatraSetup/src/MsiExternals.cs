using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace _beltatraSetup
{
	/// <summary>
	/// Edits the package before msiexec installs it. The package is in the Windows Installer
	/// stand-in's format: a zip whose entry _msi.txt holds Name=Value properties and launch conditions.
	/// </summary>
	public static class MsiExternals
	{
		const string PROPERTIES = "_msi.txt";

		public static void RemoveNetVersionCheck(string msiPath)
		{
			Edit(msiPath, lines => lines.Where(l => !l.StartsWith("LaunchCondition=NETFRAMEWORK")));
		}

		public static void SetPackageLanguage(string msiPath, int lcid)
		{
			Edit(msiPath, lines => lines.Select(l => l.StartsWith("ProductLanguage=") ? "ProductLanguage=" + lcid : l));
		}

		private static void Edit(string msiPath, Func<IEnumerable<string>, IEnumerable<string>> change)
		{
			using (ZipArchive zip = ZipFile.Open(msiPath, ZipArchiveMode.Update))
			{
				ZipArchiveEntry entry = zip.GetEntry(PROPERTIES);
				string[] lines;
				using (StreamReader reader = new StreamReader(entry.Open()))
					lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				entry.Delete();
				using (StreamWriter writer = new StreamWriter(zip.CreateEntry(PROPERTIES).Open()))
					foreach (string line in change(lines))
						writer.WriteLine(line);
			}
		}
	}
}
