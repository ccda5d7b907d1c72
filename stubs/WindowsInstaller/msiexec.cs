// Stand-in for the Windows Installer's msiexec. A package is a zip of an install tree whose entry
// _msi.txt holds the package properties (Name=Value lines; LaunchCondition=<property> lines name a
// property that must be set). "/i <package> NAME=VALUE..." installs the tree into TARGETDIR and records
// the product, one component per file, in the state file the msi.dll stand-in (msi.c) reads
// ($MSI_STATE, else ~/.msi/products), caching the package beside it; "/x <cached package>" removes
// the product's files, its cached package and its record.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

static class MsiExec
{
	const string PROPERTIES = "_msi.txt";

	static int Main(string[] args)
	{
		string state = Environment.GetEnvironmentVariable("MSI_STATE") ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".msi", "products");
		Directory.CreateDirectory(Path.GetDirectoryName(state));
		List<string[]> records = File.Exists(state) ? File.ReadAllLines(state).Select(l => l.Split('\t')).ToList() : new List<string[]>();
		string package = Path.GetFullPath(args[1].Trim());
		if (args[0] == "/x")
		{
			string[] product = records.FirstOrDefault(r => r[0] == "P" && r.Contains("LocalPackage=" + package));
			if (product == null)
				return 1605;
			foreach (string[] c in records.Where(r => r[0] == "C" && r[1] == product[1]))
				File.Delete(c[3].Replace('\\', Path.DirectorySeparatorChar));
			File.Delete(package);
			return Save(state, records.Where(r => r[1] != product[1]));
		}

		var properties = new Dictionary<string, string>();
		List<string> conditions = new List<string>();
		using (ZipArchive zip = ZipFile.OpenRead(package))
		{
			using (StreamReader reader = new StreamReader(zip.GetEntry(PROPERTIES).Open()))
				foreach (string line in reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Contains('=')))
					if (line.StartsWith("LaunchCondition="))
						conditions.Add(line.Substring(16));
					else
						properties[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
			foreach (string a in args.Skip(2).Where(a => a.Contains('=')))
				properties[a.Substring(0, a.IndexOf('='))] = a.Substring(a.IndexOf('=') + 1);
			string failed = conditions.FirstOrDefault(c => !properties.ContainsKey(c));
			if (failed != null)
			{
				Console.Error.WriteLine("msiexec: launch condition " + failed + " is not met");
				return 1603;
			}

			string code = properties["ProductCode"], target = properties["TARGETDIR"];
			string cached = Path.Combine(Path.GetDirectoryName(state), code + ".msi");
			records.RemoveAll(r => r[1] == code);
			records.Add(new[] { "P", code, "ProductName=" + properties["ProductName"], "VersionString=" + properties["ProductVersion"],
				"Language=" + properties["ProductLanguage"], "InstallLocation=" + target, "LocalPackage=" + cached });
			foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName != PROPERTIES && e.Name != ""))
			{
				string file = Path.Combine(target, entry.FullName);
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				entry.ExtractToFile(file, true);
				// The Windows Installer gives key paths in Windows form.
				records.Add(new[] { "C", code, Guid.NewGuid().ToString("B").ToUpperInvariant(), target.TrimEnd('/', '\\') + "\\" + entry.FullName.Replace('/', '\\') });
			}
			File.Copy(package, cached, true);
		}
		return Save(state, records);
	}

	static int Save(string state, IEnumerable<string[]> records)
	{
		File.WriteAllLines(state, records.Select(r => string.Join("\t", r)));
		return 0;
	}
}
