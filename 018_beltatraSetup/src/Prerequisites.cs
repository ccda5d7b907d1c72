using Microsoft.Win32;
using _beltatraSetup.Properties;

namespace _beltatraSetup
{
	public static class Prerequisites
	{
		// Release value of .NET Framework 4.8, the version the workstation is built for.
		const int NET48_RELEASE = 528040;

		/// <summary>
		/// Null when the .NET Framework the workstation needs is installed, else the message saying so.
		/// </summary>
		public static string Check()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
				if (key != null && key.GetValue("Release") is int release && release >= NET48_RELEASE)
					return null;
			return string.Format(Resources.beltatraSetupDemandVersion, "4.8") + Resources.beltatraSetupDemandVersionAppendix;
		}
	}
}
