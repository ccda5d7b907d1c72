using System.Diagnostics;

namespace obveza.Logs.Platform
{
	public static class LogEvent
	{
		/// <summary>Registers the event source the journal writes errors and alerts under (needs administrator rights).</summary>
		public static void Install(string applicationName)
		{
			if (!EventLog.SourceExists(applicationName))
				EventLog.CreateEventSource(applicationName, "Application");
		}
	}
}
