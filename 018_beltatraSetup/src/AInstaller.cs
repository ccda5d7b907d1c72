/*
 * Uninstalls earlier copies of a product, installs an MSI package carried in the program's
 * resources, then builds the working folder tree and an identifier file under the chosen
 * directory. findLastInstallation must run before Run: it fills piFindProgramms, and Run passes
 * that list to removeInstallations. Run writes the package to a temporary file and patches it
 * through MsiExternals. It then runs msiexec through ShellExec and deletes the temporary file on
 * every exit path. Subclasses decide where messages, log lines and state go; ConsoleInstaller
 * prints all three to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using _beltatraSetup.Properties;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using obveza.Tools;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace _beltatraSetup
{
	public abstract class AInstaller
	{
		/// <summary>
		/// Matches one or more characters, none of which is &lt;, &gt;, |, NUL or a double quote.
		/// For example, C:\Beltatra passes and C:\a|b fails. An empty string fails as well.
		/// </summary>
		public const string INCORRECT_PATH_CHARACTERS = @"^[^<>|\0\""]+$";
		const string ID_FILENAME = "id";
		const string DATA_PATH = "Data";
		/// <summary>
		/// Путь в файлу идентификатора.
		/// </summary>
		internal static string IdFilePath { get; } = Path.Combine("Cfg", DATA_PATH, ID_FILENAME);

		protected abstract void showMessage(string message);
		protected abstract void logMessage(string message);
		protected abstract void setState(string message, bool state);

		public string CultureName { get; set; }

		/// <summary>
		/// Installed products found by findLastInstallation and removed by removeInstallations. If
		/// findLastInstallation was never called, the list stays empty and Run removes nothing.
		/// </summary>
		List<MSI.ProgrammInfo> piFindProgramms = new List<MSI.ProgrammInfo>();

		public void Run(string installDirectory)
		{
			// The directory goes into a quoted msiexec argument below, so ruling out a double
			// quote keeps the value from ending that quote early.
			if (!Regex.IsMatch(installDirectory, INCORRECT_PATH_CHARACTERS))
				throw new ArgumentException(Resources.beltatraBadInstallDirectoryName);
			// The name is random inside the temp folder. The finally block deletes the file
			// whether installation succeeds, returns early or throws.
			string tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

			try
			{
				// A false result means a previous package file is missing. Installation stops
				// before the temporary file is written, but products earlier in the list may
				// already be uninstalled.
				if (!removeInstallations())
					return;

				logMessage(Resources.beltatraSetupNewVersion + Application.ProductVersion);
				File.WriteAllBytes(tempFile, Resources.beltatraSetup);
				string updatedFile = tempFile;
				// Only the temporary copy is patched; the embedded resource bytes stay unchanged.
				MsiExternals.RemoveNetVersionCheck(updatedFile);
				// Any culture other than ru-RU, including a null CultureName, gets the package
				// language 1033.
				if (CultureName != "ru-RU")
					MsiExternals.SetPackageLanguage(updatedFile, 1033);
				// With installDirectory C:\Beltatra this gives /i "<temp file>" /passive
				// TARGETDIR="C:\Beltatra" HIDDENINSTALL=TRUE.
				string Arguments = "/i \"" + updatedFile + "\" /passive TARGETDIR=\"" + installDirectory + "\" HIDDENINSTALL=TRUE";
				int result;
				// A timeout of -1 waits with no limit. Any nonzero code, including -1 from
				// ShellExec when no process starts, throws.
				if ((result = ShellExec("msiexec", Arguments, -1)) != 0)
					throw new ApplicationException(string.Format(Resources.beltatraSetupInstallingFailsException, result));

				logMessage(Resources.beltatraCreatingDirectories);

				// Paths are relative to installDirectory. CreateDirectory also makes missing
				// parents, so Exg itself needs no entry.
				List<string> directories = new List<string>();
				directories.Add(Path.Combine("Cfg", "EdSequence"));
				directories.Add(Path.Combine("Cfg", "MsgSequence"));
				directories.Add(Path.Combine("Cfg", "PrnPrm"));
				directories.Add(Path.Combine("Cfg", "Operator"));
				directories.Add(Path.Combine("Cfg", DATA_PATH));
				directories.Add(Path.Combine("Cfg", "Installation"));

				string exg = Path.Combine("Exg", "ufebs");
				directories.Add(exg);
				directories.Add(Path.Combine(exg, "cli"));
				directories.Add(Path.Combine(exg, "chk"));

				string exge = Path.Combine("Exg", "own");
				directories.Add(exge);
				directories.Add(Path.Combine(exge, "cli"));
				directories.Add(Path.Combine(exge, "clisb"));
				directories.Add(Path.Combine(exge, "chk"));

				string exgf = Path.Combine("Exg", "swift");
				directories.Add(exgf);
				directories.Add(Path.Combine(exgf, "cli"));
				directories.Add(Path.Combine(exgf, "clisb"));
				directories.Add(Path.Combine(exgf, "chk"));

				string exgg = Path.Combine("Exg", "swiftmx");
				directories.Add(exgg);
				directories.Add(Path.Combine(exgg, "cli"));
				directories.Add(Path.Combine(exgg, "clisb"));
				directories.Add(Path.Combine(exgg, "chk"));

				string exgh = Path.Combine("Exg", "iso");
				directories.Add(exgh);
				directories.Add(Path.Combine(exgh, "cli"));

				string exgi = Path.Combine("Exg", "agent");
				directories.Add(exgi);
				directories.Add(Path.Combine(exgi, "cli"));
				directories.Add(Path.Combine(exgi, "chk"));

				directories.Add(Path.Combine("Exg", "inc"));
				directories.Add(Path.Combine("Exg", "info"));
				directories.Add(Path.Combine("Exg", "snd"));
				directories.Add(Path.Combine("Exg", "out"));
				directories.Add(Path.Combine("Exg", "rcv"));

				directories.Add(Path.Combine("Stg", "inp"));
				directories.Add(Path.Combine("Stg", "snd"));
				directories.Add(Path.Combine("Stg", "acp"));
				directories.Add(Path.Combine("Stg", "rcv"));
				directories.Add(Path.Combine("Stg", "tck"));
				directories.Add(Path.Combine("Stg", "err"));
				directories.Add(Path.Combine("Stg", "info"));
				directories.Add(Path.Combine("Stg", "usr"));

				foreach (string d in directories)
				{
					string path = Path.Combine(installDirectory, d);
					if (!Directory.Exists(path))
						Directory.CreateDirectory(path);
				}

				// This must come after the loop, because the identifier file is written into
				// Cfg\Data, which the loop creates.
				AddIdFile(installDirectory);

				// Ensures one trailing separator, e.g. C:\Beltatra becomes C:\Beltatra\ while C:\Beltatra\ is
				// kept as is.
				string firstfile = (installDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())) ? installDirectory : installDirectory + Path.DirectorySeparatorChar;

				// NeedInstallFile receives the thread's culture name, not CultureName.
				NeedInstallFile needFile = new NeedInstallFile(firstfile);
				needFile.CreateFile(Thread.CurrentThread.CurrentCulture.Name);
			}
			finally
			{
				if (File.Exists(tempFile))
					File.Delete(tempFile);
			}
		}

		/// <summary>
		/// Writes 16 bytes from a cryptographic random generator to Cfg\Data\id under the install
		/// directory. A later install into the same folder keeps an existing non-empty file, so the
		/// identifier survives reinstalls.
		/// </summary>
		private static void AddIdFile(string installDirectory)
		{
			string idFile = Path.Combine(installDirectory, IdFilePath);
			if (File.Exists(idFile))
			{
				FileInfo info = new FileInfo(idFile);
				// A zero-length file is treated as missing and is written again.
				if (info.Length !=0)
				{
					// не пересоздаём файл, если он имеет ненулевую длину 
					return;
				}
			}

			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				byte[] rand = new byte[16];
				rng.GetBytes(rand);
				File.WriteAllBytes(idFile, rand);
			}
		}

		/// <summary>
		/// Поиск последней версии установленной через msi
		///  и вывести соответствие в список
		/// </summary>
		/// <param name="product_name">Имя программы для поиска</param>
		public string findLastInstallation(string product_name, string exe_name)
		{
			// Returns the folder of the first product whose component path contains exe_name, cut
			// before the first case-insensitive \bin, e.g. C:\Beltatra\bin\app.exe gives C:\Beltatra;
			// string.Empty when none matches. Also fills the list removeInstallations walks.
			List<string> product_code = null;
			// FindByName replaces product_code with a new list whose entries match piFindProgramms
			// by position.
			piFindProgramms = MSI.FindByName(product_name, ref product_code);
			// The logged version always comes from the first product found, even when a later
			// product code supplies the path.
			MSI.ProgrammInfo pi = piFindProgramms.FirstOrDefault();
			foreach (string pc in product_code)
			{
				string path = MSI.GetTargetPath(pc, exe_name);

				if (!string.IsNullOrEmpty(path))
				{
					int index = path.IndexOf("\\bin", StringComparison.InvariantCultureIgnoreCase);
					// index > 0 means a path that starts with \bin is returned whole.
					if (index > 0)
						path = path.Substring(0, index);

					if (pi != null)
						logMessage(Resources.beltatraSetupPreviousVersion + pi.INSTALLPROPERTY_VERSIONSTRING);
					logMessage(Resources.beltatraSetupPrevVersionDir + path);
					return path;
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Удаление предыдущих установок
		/// </summary>
		protected bool removeInstallations()
		{
			// Each product is uninstalled through its cached local package. An empty list returns
			// true at once.
			foreach (MSI.ProgrammInfo pi in piFindProgramms)
			{
				if (File.Exists(pi.INSTALLPROPERTY_LOCALPACKAGE))
				{
					string Arguments = "/x \"" + pi.INSTALLPROPERTY_LOCALPACKAGE + "\" /passive  HIDDENINSTALL=TRUE";
					int result = 0;
					// A nonzero exit throws, so products later in the list stay installed.
					if ((result = ShellExec("msiexec", Arguments, -1)) != 0)
						throw new ApplicationException(string.Format(Resources.beltatraSetupDeletingFailsException, result));
				}
				else
				{
					// The message names the product and the missing package path. Returning false
					// makes Run stop.
					showMessage(string.Format(Resources.beltatraSetupDistrFileNotFoundError, pi.INSTALLPROPERTY_PRODUCTNAME, pi.INSTALLPROPERTY_LOCALPACKAGE));
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Starts a program with a hidden window and returns its exit code. It returns -1 when no
		/// process is started or the wait times out, so callers cannot tell that from an exit code
		/// of -1.
		/// </summary>
		private int ShellExec(string path, string args, int timeout)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(path, args);
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			using Process proc = Process.Start(startInfo);

			if (proc == null)
				return -1;

			if (timeout >= -1)
			{
				// WaitForExit(-1) waits without a limit.
				if (!proc.WaitForExit(timeout))
				{
					showMessage("Истекло время ожидания ответа от выполнения файла " + path);
					return -1;
				}
			}

			return proc.ExitCode;
		}
	}

	/// <summary>
	/// The constructor looks up earlier installations, so a following Run call has a list of
	/// products to remove.
	/// </summary>
	public class ConsoleInstaller : AInstaller
	{
		public ConsoleInstaller(string product_name, string exe_name)
		{
			findLastInstallation(product_name, exe_name);
		}
		protected override void showMessage(string message)
		{
			Console.WriteLine(message);
		}
		protected override void logMessage(string message)
		{
			Console.WriteLine(message);
		}
		protected override void setState(string message, bool state)
		{
			Console.WriteLine(message);
		}
	}
}
