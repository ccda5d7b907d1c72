/*
 * Gate message for one SWIFT MX file, adding its measured length and whether it ends a listing.
 */
using obveza.Logs;
using beltatra.Gate.Properties;

namespace beltatra.Gate.SAX
{
	public class SwiftMxGateMessage : GateMessage
	{
		/// <summary>
		/// Файл образует SWIFT-контейнер с предыдущим файлом
		/// </summary>
		public bool IsLastFile { get; }
		public long FileLength { get; set; }

		/// <summary>
		/// isLastFile defaults to true, so a file created without it flushes all pending envelopes
		/// once processed.
		/// </summary>
		public SwiftMxGateMessage(string gateName, string fullFilename, bool isLastFile = true) : base(gateName, fullFilename, true)
		{
			IsLastFile = isLastFile;
		}

		public override void reportEnter()
		{
			ObvezaLog.PrintFileName(
				LogMsgTypes.Info, GateName, Filename, string.Format(Resource.beltatraGateLogFileProcessingStarted, FullFilename));
		}
	}
}
