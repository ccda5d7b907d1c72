using System;
using System.Globalization;
using System.Linq;

namespace _beltatraSetup
{
	static class Program
	{
		/// <summary>
		/// Without a folder on the command line the setup window runs; with one (beside /NP) the
		/// console installer installs into it; its failure is printed and the exit code is 1.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string directory = args.FirstOrDefault(a => !string.Equals(a, "/NP", StringComparison.OrdinalIgnoreCase));
			if (directory == null)
				ClassStart.Start();
			else
				try
				{
					new ConsoleInstaller("OBVEZA-BELTATRA", "beltatra.exe") { CultureName = CultureInfo.CurrentCulture.Name }.Run(directory);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex.Message);
					Environment.ExitCode = 1;
				}
		}

		internal static bool IsAdmin()
		{
			return obveza.Tools.UserTools.UserTools.IsAdmin();
		}
	}
}
