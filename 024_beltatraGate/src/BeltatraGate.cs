using System.Collections.Generic;
using System.IO;
using beltatra.Cfg.Helpers;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX;
using beltatra.Stg;
using ServiceOffice = beltatra.Gate.SAX.ServiceOffice;

namespace beltatra.Gate
{
	/// <summary>
	/// The gates of the operator's workstation, loaded by the start (Assembly.Load("beltatraGate")):
	/// Init starts every folder gate the work mode and the configuration enable, Done stops them.
	/// </summary>
	public static class BeltatraGate
	{
		private static readonly List<FileRegistratorGate> _gates = new List<FileRegistratorGate>();

		public static void Init()
		{
			var gates = new FileRegistratorGate[]
			{
				new GateAgent(), new GateEd501(), new GateEd503(), new GateEd514(),
				new ServiceOffice.GateEd501(), new ServiceOffice.GateEd503(), new ServiceOffice.GateEd506(), new ServiceOffice.GateEd514()
			};
			foreach (var gate in gates)
			{
				if (!gate.initialize() || !gate.IsStartEnabled()) continue;
				gate.OnOutMessage += writeOutMessage;
				if (gate.start() == 0) _gates.Add(gate);
			}
			ExchangeGate.StartConfigured();
		}

		public static void Done()
		{
			ExchangeGate.StopStarted();
			foreach (var gate in _gates) gate.done();
			_gates.Clear();
		}

		/// <summary>The stored message as a file named after its source, for the exchange to send.</summary>
		private static void writeOutMessage(object gate, MessageProcessingData processingData)
		{
			BeltatraStg.GateStorages.Input.SelectData(processingData.IdInStorage, out byte[] data);
			Directory.CreateDirectory(Directories.Exchange.Snd);
			File.WriteAllBytes(Path.Combine(Directories.Exchange.Snd, processingData.SourceFilename), data);
		}
	}
}
