/*
 * Wraps an agent SOAP message for storage. Save writes the envelope to a temporary file and
 * inserts it with attributes taken from the envelope, and UpdateStatus changes the record's state
 * by its storage id.
 */
using System.IO;
using cos.Ufebs;
using obveza.Logs;
using obveza.Ufebs.Enums;
using beltatra.Cfg.Helpers;
using beltatra.Common;
using beltatra.Common.Tools;
using beltatra.Common.Tools.ValidationErrors;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

namespace beltatra.Gate.SAX
{
	public class AgentGateProcessedMessage : AClientProcessedMessage
	{
		/// <summary>
		/// GateMessage для Агента
		/// </summary>
		/// <param name="gateName">Наименование шлюза</param>
		/// <param name="processingData">Данные для обработки в общем Gate-е</param>
		public AgentGateProcessedMessage(string gateName, MessageProcessingData processingData) : base(gateName, processingData)
		{
		}

		/// <summary>
		/// This is null when ProcessingData is not an AgentMessageProcessingData, so Save only
		/// works with that data type.
		/// </summary>
		public IsolatedUserSoapEnvelopeHelper EnvelopeHelper => (ProcessingData as AgentMessageProcessingData)?.EnvelopeHelper;

		/// <summary>
		/// Запись в хранилище СПФС
		/// </summary>
		public override void Save(IStorage storage)
		{
			StorageAttributes attrs = EnvelopeHelper.getIncomeAttributes(ProcessingData.SourceFilename);
			string tmpFN = Path.Combine(
				Directories.Common.Tmp, "soap_" + ProcessingData.SourceFilename);

			using (new TempFile(tmpFN))
			{
				// The envelope is written to disk first and then reopened for reading, so the
				// storage receives the file contents as a stream.
				EnvelopeHelper.saveEnvelopeToFile(tmpFN);
				using (FileStream fs = new FileStream(tmpFN, FileMode.Open))
				{
					// UpdateStatus later uses the returned id to find this record.
					ProcessingData.IdInStorage = storage.Insert(fs, attrs);
				}
			}

			ObvezaLog.PrintFileName(LogMsgTypes.Debug, GateName, ProcessingData.SourceFilename, string.Format(Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage));
		}

		/// <summary>
		/// Сменить статус файла
		/// </summary>
		public override void UpdateStatus(IStorage storage, DocState newState)
		{
			// Any failure is logged rather than thrown, so a failed status change does not stop
			// the caller.
			try
			{
				StorageAttributes attrs = new StorageAttributes();
				attrs.Control = true;
				attrs.State = newState;
				storage.UpdateAttributes(ProcessingData.IdInStorage, attrs);
			}
			catch (System.Exception error)
			{
				ObvezaLog.Print(LogMsgTypes.Error, GateName, error.ToString());
			}
		}
	}
}
