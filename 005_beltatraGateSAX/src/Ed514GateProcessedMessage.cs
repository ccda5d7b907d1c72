/*
 * Carries one built ED514 through signing and storage. MakeSigEnvelope serializes the document
 * into a signature envelope kept in ProcessingData, and Save stores that envelope with attributes
 * taken from the document. The envelope must therefore exist before Save runs; in GateEd514 the
 * signing stage handles items before the store stage.
 */
using System.IO;
using cos.Ufebs;
using obveza.Logs;
using obveza.Ufebs.Enums;
using beltatra.Cfg.Helpers;
using beltatra.Stg;
using obveza.Ufebs;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;

namespace beltatra.Gate.SAX
{
	public class Ed514GateProcessedMessage : AClientProcessedMessage
	{
		private readonly ED514 _ed514;

		/// <summary>
		/// Same as the other constructor, but it also records the workplace number, which Save
		/// copies into the storage attributes.
		/// </summary>
		public Ed514GateProcessedMessage(string gateName, cos.Ufebs.ED514 ed514, string workplaceNumber)
			: base(gateName,
				new MessageProcessingData(
					makeEdRefIdFilename(ed514),
					new cos.Ufebs.DocInfo(ed514),
					DocSource.Swift,
					workplaceNumber))
		{
			_ed514 = ed514;
		}

		public Ed514GateProcessedMessage(string gateName, cos.Ufebs.ED514 ed514)
			: base(gateName,
				new MessageProcessingData(
					makeEdRefIdFilename(ed514),
					new cos.Ufebs.DocInfo(ed514),
					DocSource.Swift))
		{
			_ed514 = ed514;
		}

		/// <summary>
		/// Joins author, date and number with '_' and appends the enum name; for example, author A,
		/// date D and number 7 give "A_D_7.ED514".
		/// </summary>
		internal static string makeEdRefIdFilename(EDRefID edRefId)
			=> edRefId.EDAuthor + "_" + edRefId.EDDate + "_" + edRefId.EDNo + "." + DocTypes.ED514.ToString();

		public void MakeSigEnvelope()
		{
			cos.Ufebs.Serialization.EDSerializer ser = new cos.Ufebs.Serialization.EDSerializer();
			MemoryStream ms = new MemoryStream();
			ser.Serialize(ms, _ed514);
			ProcessingData.SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray());
		}

		public override void Save(IStorage storage)
		{
			StorageAttributes att = new StorageAttributes();
			att.FileName = ProcessingData.SourceFilename;
			att.DocType = DocTypes.ED514;
			att.State = DocState.Created;
			att.Source = DocSource.Swift;
			att.EDNo = DocInfo.strNumber;
			att.EDDate = DocInfo.strDate;
			att.EDAuthor = DocInfo.strAuthor;
			att.WorkplaceNumber = ProcessingData.WorkplaceNumber;
			// Rebuilds a stream from the envelope that MakeSigEnvelope created, and the whole
			// buffer is stored.
			MemoryStream ms = Utils.MakeSigEnvelopeStream(ProcessingData.SigEnvelope);

			ms.Seek(0, SeekOrigin.Begin);
			ProcessingData.IdInStorage = storage.Insert(ms.ToArray(), att);

			ObvezaLog.PrintFileName(LogMsgTypes.Debug, GateName, ProcessingData.SourceFilename, string.Format(Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage));
		}

		/// <summary>
		/// Unlike the agent message, a storage failure here propagates to the caller.
		/// </summary>
		public override void UpdateStatus(IStorage storage, DocState newState)
		{
			StorageAttributes att = new StorageAttributes();
			att.Control = true;
			att.State = newState;
			storage.UpdateAttributes(ProcessingData.IdInStorage, att);
		}

	}
}
