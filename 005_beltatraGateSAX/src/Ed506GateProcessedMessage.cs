/*
 * Stores an ED506 file of the service office as a signed envelope. Save inserts it with attributes
 * taken from the source file and the document reference, and keeps the record id in
 * ProcessingData. UpdateStatus addresses the record by that id, so it only works after Save.
 */
using cos.Ufebs;
using obveza.Logs;
using obveza.Ufebs.Enums;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;

namespace beltatra.Gate.SAX
{
	/// <summary>An ED506 of the service office: its signed envelope goes into the input storage.</summary>
	public class Ed506GateProcessedMessage : AClientProcessedMessage
	{
		public Ed506GateProcessedMessage(string gateName, MessageProcessingData processingData)
			: base(gateName, processingData)
		{
		}

		public override void Save(IStorage storage)
		{
			var storageAttrs = new StorageAttributes
			{
				FileName = ProcessingData.SourceFilename,
				DocType = DocTypes.ED506,
				State = DocState.SyntaxChecked,
				Source = ProcessingData.Source,
				EDNo = DocInfo.strNumber,
				EDDate = DocInfo.strDate,
				EDAuthor = DocInfo.strAuthor,
				WorkplaceNumber = ProcessingData.WorkplaceNumber
			};
			// The id is kept so that later status updates reach this record.
			ProcessingData.IdInStorage = storage.Insert(Utils.MakeSigEnvelopeStream(ProcessingData.SigEnvelope), storageAttrs);

			ObvezaLog.PrintFileName(LogMsgTypes.Message, GateName, ProcessingData.SourceFilename, string.Format(Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage));
		}

		public override void UpdateStatus(IStorage storage, DocState newState)
		{
			// Passes only Control and the new state for the record Save inserted.
			storage.UpdateAttributes(ProcessingData.IdInStorage, new StorageAttributes { Control = true, State = newState });
		}
	}
}
