/*
 * Wraps an ED503 as a processed gate message. The constructors derive the storage file name
 * author_date_number.503, and MakeSigEnvelope serializes the document into the signature envelope.
 * Save inserts that envelope and records the storage id, and UpdateStatus changes the state of
 * that stored record. MakeSigEnvelope must run before Save, and Save before UpdateStatus, because
 * each one reads what the previous one set.
 */
namespace beltatra.Gate.SAX.SwiftMtProcessing
{
    using System.IO;
    using beltatra.Gate.ProcessingData;
    using beltatra.Gate.SAX.Properties;
    using beltatra.Gate.Extensions;
    using obveza.Logs;
    using beltatra.Stg;
    using obveza.Ufebs;
    using cos.Ufebs;
    using obveza.Ufebs.Enums;
    using cos.Ufebs.Serialization;

    /// <summary>Обработанное ЭД 503</summary>
    public class Ed503GateProcessedMessage : AClientProcessedMessage
    {
        /// <summary>Объект ED503</summary>
        private readonly ED503 _ed503;


        /// <summary>Формирует имя файла ED503 по реквизитам ЭД</summary>
        internal static string makeEdRefIdFilename(EDRefID edRefId)
        {
            // Example: author A, date D and number N give "A_D_N.503".
            return edRefId.EDAuthor + "_" + edRefId.EDDate + "_" + edRefId.EDNo + ".503";
        }


        /// <summary>Создает обработанное сообщение для ED503</summary>
        public Ed503GateProcessedMessage(string gateName, ED503 ed503, string workplaceNumber)
            : base(gateName, new MessageProcessingData(makeEdRefIdFilename(ed503), new DocInfo(ed503), DocSource.InternalProgramModule, workplaceNumber))
        {
            this._ed503 = ed503;
        }

        /// <summary>
        /// Same as the constructor above, but no workplace number is passed to the processing data.
        /// </summary>
        public Ed503GateProcessedMessage(string gateName, ED503 ed503)
            : base(gateName, new MessageProcessingData(makeEdRefIdFilename(ed503), new DocInfo(ed503), DocSource.InternalProgramModule))
        {
            this._ed503 = ed503;
        }

        /// <summary>Сериализует ED503 в массив байт, которыми заполняется SigEnvelope</summary>
        public void MakeSigEnvelope()
        {
            EDSerializer edSerializer = new EDSerializer();
            MemoryStream ms = new MemoryStream();

            edSerializer.Serialize(ms, _ed503);
            ProcessingData.SigEnvelope = Utils.MakeSigEnvelope(ms.ToArray());
        }

        /// <summary>Сохраняет ЭД503 в хранилище</summary>
        public override void Save(IStorage storage)
        {
            // Every inserted ED503 starts in state AutomaticAuthorisedAndReceived, and its
            // reference fields are taken from DocInfo.
            StorageAttributes stgAttrs = new StorageAttributes
            {
                FileName = ProcessingData.SourceFilename,
                DocType = DocTypes.ED_503,
                State = DocState.AutomaticAuthorisedAndReceived,
                Source = DocSource.InternalProgramModule,
                EDNo = DocInfo.strNumber,
                EDDate = DocInfo.strDate,
                EDAuthor = DocInfo.strAuthor,
                WorkplaceNumber = ProcessingData.WorkplaceNumber
            };

            // Добавление сообщения в БД
            ProcessingData.IdInStorage = storage.Insert(ProcessingData.SigEnvelope, stgAttrs);

            // Печать в Лог
            obveza.Logs.ObvezaLog.PrintFileName(LogMsgTypes.LogInfo, GateName, ProcessingData.SourceFilename,
                                          Resource.gateRecordInserted, ProcessingData.SourceFilename, ProcessingData.IdInStorage);
        }

        /// <summary>
        /// Changes only the state, with Control set, on the record whose id Save stored.
        /// </summary>
        public override void UpdateStatus(IStorage storage, DocState newState)
        {
            StorageAttributes stgAttrs = new StorageAttributes
            {
                Control = true,
                State = newState
            };
            storage.UpdateAttributes(ProcessingData.IdInStorage, stgAttrs);
        }
    }
}
