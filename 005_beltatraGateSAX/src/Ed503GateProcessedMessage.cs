/*
 * Wraps an ED503 object for storage through a gate. Both constructors build the processing data
 * from a file name derived from the message's author, date and number, from DocInfo and from the
 * Gate source; one also passes a workplace number. MakeSigEnvelope serializes the ED503 into
 * ProcessingData.SigEnvelope, and Save reads that envelope, so it must be called first. Save
 * inserts the envelope bytes and keeps the returned id, which UpdateStatus then uses.
 */
using System.IO;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Ufebs;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;
using obveza.Ufebs.Enums;
using obveza.Logs;

namespace beltatra.Gate.SAX
{
    /// <summary>
    /// Обрабатываемое ED503 сообщение; работа с БД.
    /// </summary>
    public class Ed503GateProcessedMessage : AClientProcessedMessage
    {
        /// <summary>
        /// Kept so MakeSigEnvelope can serialize the message after construction.
        /// </summary>
        private readonly ED503 _ed503;

        /// <summary>
        /// Инициализация
        /// </summary>
        public Ed503GateProcessedMessage(string gateName, ED503 ed503, string workplaceNumber)
            : base(gateName, new MessageProcessingData(makeEdRefIdFilename(ed503), new DocInfo(ed503),
                                                       DocSource.Gate, workplaceNumber))
        {
            _ed503 = ed503;
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        public Ed503GateProcessedMessage(string gateName, ED503 ed503)
            : base(gateName, new MessageProcessingData(makeEdRefIdFilename(ed503), new DocInfo(ed503),
                                                       DocSource.Gate))
        {
            // Same as the other constructor but without a workplace number in the processing data.
            _ed503 = ed503;
        }

        /// <summary>
        /// Создает конверт подписи из сериализованного сообщения
        /// </summary>
        public void MakeSigEnvelope()
        {
            var serializer = new EDSerializer();
            var ms = new MemoryStream();

            // The serializer writes the whole message into the memory stream; ToArray then copies
            // all written bytes.
            serializer.Serialize(ms, _ed503);
            // Save depends on this value, so this call must come before Save.
            ProcessingData.SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray());
        }

        /// <summary>
        /// Сохранение в хранилище
        /// </summary>
        public override void Save(IStorage storage)
        {
            var storageAttrs = new StorageAttributes
                               {
                                   FileName = ProcessingData.SourceFilename,
                                   DocType = DocTypes.ED503,
                                   State = DocState.SyntaxChecked,
                                   Source = DocSource.Gate,
                                   EDNo = DocInfo.strNumber,
                                   EDDate = DocInfo.strDate,
                                   EDAuthor = DocInfo.strAuthor,
                                   WorkplaceNumber = ProcessingData.WorkplaceNumber
                               };
            // The envelope stream is rewound and its full content copied into an array for Insert.
            var ms = Utils.MakeSigEnvelopeStream(ProcessingData.SigEnvelope);
            ms.Seek(0, SeekOrigin.Begin);

            // The returned id is stored so UpdateStatus can address this record.
            ProcessingData.IdInStorage = storage.Insert(ms.ToArray(), storageAttrs);

            ObvezaLog.PrintFileName(LogMsgTypes.Message, GateName, ProcessingData.SourceFilename, string.Format(Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage));
        }

        internal static string makeEdRefIdFilename(EDRefID edRefId)
        {
            // Builds "author_date_number.503"; for author A, date D and number N the result is
            // "A_D_N.503". A null part is concatenated as an empty string, so all three null give
            // "__.503".
            return edRefId.EDAuthor + "_" + edRefId.EDDate + "_" + edRefId.EDNo + ".503";
        }

        /// <summary>
        /// Обновляет статус в хранилище
        /// </summary>
        public override void UpdateStatus(IStorage storage, DocState newState)
        {
            // Only Control and State are assigned on the new attribute set sent for this id.
            var attributes = new StorageAttributes();
            attributes.Control = true;
            attributes.State = newState;
            storage.UpdateAttributes(ProcessingData.IdInStorage, attributes);
        }
    }
}
