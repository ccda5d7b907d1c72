/*
 * Wraps an ED514 as a gate message. Its storage file name is built from the document's author,
 * date and number. MakeSigEnvelope must be called before Save, because Save inserts whatever
 * SigEnvelope holds. Save stores the record id that UpdateStatus later uses to change its state.
 */
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Serialization;
using beltatra.Gate.Extensions;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;
using System.IO;

namespace beltatra.Gate.SAX.SwiftMxProcessing
{
    public class Ed514GateProcessedMessage : AClientProcessedMessage
    {
        private readonly ED514 _ed514;

        /// <summary>
        /// Joins author, date and number with underscores and appends ".ED514". For example, author
        /// "A1", date "D" and number "7" give "A1_D_7.ED514".
        /// </summary>
        internal static string makeEdRefIdFilename(EDRefID edRefId)
        {
            return edRefId.EDAuthor + "_" + edRefId.EDDate + "_" + edRefId.EDNo + ".ED514";
        }

        public Ed514GateProcessedMessage(string gateName, ED514 ed514, string workplaceNumber)
            : base(gateName, new MessageProcessingData(makeEdRefIdFilename(ed514), new DocInfo(ed514), DocSource.OBVEZA, workplaceNumber))
        {
            _ed514 = ed514;
        }

        /// <summary>
        /// Same as the other constructor, but no workplace number is passed to the processing data.
        /// </summary>
        public Ed514GateProcessedMessage(string gateName, ED514 ed514)
            : base(gateName, new MessageProcessingData(makeEdRefIdFilename(ed514), new DocInfo(ed514), DocSource.OBVEZA))
        {
            _ed514 = ed514;
        }

        /// <summary>
        /// Serializes the wrapped ED514 and stores the signature envelope of those bytes. Changes
        /// to the document made after this call are not in the envelope.
        /// </summary>
        public void MakeSigEnvelope()
        {
            var serializer = new EDSerializer();
            var ms = new MemoryStream();

            serializer.Serialize(ms, _ed514);

            ProcessingData.SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray());
        }

        /// <summary>
        /// Inserts the envelope with ED514 attributes in Received state and records the returned id
        /// for UpdateStatus.
        /// </summary>
        public override void Save(IStorage storage)
        {
            var attr = new StorageAttributes();
            attr.FileName = ProcessingData.SourceFilename;
            attr.DocType = DocTypes.ED514;
            attr.State = DocState.Received;
            attr.Source = DocSource.OBVEZA;
            attr.EDNo = DocInfo.strNumber;
            attr.EDDate = DocInfo.strDate;
            attr.EDAuthor = DocInfo.strAuthor;
            attr.WorkplaceNumber = ProcessingData.WorkplaceNumber;
            ProcessingData.IdInStorage = storage.Insert(ProcessingData.SigEnvelope, attr);

            ObvezaLog.PrintFileName(LogMsgTypes.Trace, GateName, ProcessingData.SourceFilename, Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage);
        }

        /// <summary>
        /// Changes only the control flag and state of the record saved earlier under IdInStorage.
        /// </summary>
        public override void UpdateStatus(IStorage storage, DocState newState)
        {
            var attr = new StorageAttributes();
            attr.Control = true;
            attr.State = newState;

            storage.UpdateAttributes(ProcessingData.IdInStorage, attr);
        }
    }
}
