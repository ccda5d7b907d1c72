/*
 * Represents a grouped ED514 as one gate message over the source files it was built from. Closing,
 * clearing and the leave report apply to every file in the group.
 */
using System.Collections.Generic;
using System.Linq;

namespace beltatra.Gate.SAX
{
	public class SwiftMxsGateMessage : GateMessage
	{
		public IReadOnlyList<SwiftMxGateMessage> Messages { get; }

		/// <summary>
		/// No source path is passed; Filename is set afterwards to the generated ED514 name.
		/// </summary>
		public SwiftMxsGateMessage(string gateName, string filename, IReadOnlyList<SwiftMxGateMessage> messages)
			: base(gateName, null, true)
		{
			Messages = messages;
			Filename = filename;
		}

		public override void CloseSource()
		{
			foreach (var message in Messages)
			{
				message.CloseSource();
			}
		}

		public void DeleteSources()
		{
			foreach (var message in Messages)
			{
				message.DeleteSourceFile();
			}
		}

		protected override void ClearSources()
		{
			CloseSource();
			DeleteSources();
		}

		public override void reportLeave()
		{
			base.reportLeave();
			if (Messages.Any())
			{
				// Names are joined with a comma, newline and tab, so the log shows one per line.
				var filenames = new string[Messages.Count];
				for (var i = 0; i < Messages.Count; ++i)
				{
					filenames[i] = Messages[i].Filename;
				}
				var filenamesListString = string.Join(", \n\t", filenames);
				obveza.Logs.ObvezaLog.PrintFileName(obveza.Logs.LogMsgTypes.Info, GateName, Filename, "Обработаны файлы: \n\t" + filenamesListString);
			}
		}
	}
}
