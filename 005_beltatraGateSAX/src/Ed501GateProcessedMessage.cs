/*
 * Stores an ED501 message that came through a gate and later changes its state in the storage.
 * Save fills storage attributes from the processing data and the document info, inserts the
 * signature envelope stream, keeps the returned id in ProcessingData.IdInStorage and logs the
 * insert. UpdateStatus addresses the record by that id, so Save has to run before it.
 */
using cos.Ufebs;
using beltatra.Gate.ProcessingData;
using beltatra.Gate.SAX.Properties;
using beltatra.Stg;
using obveza.Ufebs.Enums;
using obveza.Logs;

namespace beltatra.Gate.SAX
{
    /// <summary>
    /// Обрабатываемое ED501 сообщение; работа с БД.
    /// </summary>
    public class Ed501GateProcessedMessage : AClientProcessedMessage
    {
        /// <summary>
        /// Инициализация
        /// </summary>
        public Ed501GateProcessedMessage(string gateName, MessageProcessingData processingData)
            : base(gateName, processingData)
        {
        }

        /// <summary>
        /// Сохранение в хранилище
        /// </summary>
        public override void Save(IStorage storage)
        {
            // A new record starts in state SyntaxChecked with source Gate; number, date and author
            // come from DocInfo.
            var storageAttrs = new StorageAttributes
                               {
                                   FileName = ProcessingData.SourceFilename,
                                   DocType = DocTypes.ED501,
                                   State = DocState.SyntaxChecked,
                                   Source = DocSource.Gate,
                                   EDNo = DocInfo.strNumber,
                                   EDDate = DocInfo.strDate,
                                   EDAuthor = DocInfo.strAuthor,
                                   WorkplaceNumber = ProcessingData.WorkplaceNumber
                               };
			// The id from Insert is kept in ProcessingData so that later status updates reach the
			// same record.
			ProcessingData.IdInStorage = storage.Insert(Utils.MakeSigEnvelopeStream(ProcessingData.SigEnvelope), storageAttrs);

            ObvezaLog.PrintFileName(LogMsgTypes.Message, GateName, ProcessingData.SourceFilename, string.Format(Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage));
        }

        /// <summary>
        /// Обновляет статус в хранилище
        /// </summary>
        public override void UpdateStatus(IStorage storage, DocState newState)
        {
            // The update sends a new attribute set in which only Control and State are assigned.
            var attributes = new StorageAttributes();
            attributes.Control = true;
            attributes.State = newState;
            storage.UpdateAttributes(ProcessingData.IdInStorage, attributes);
        }
    }
}
