using cos.Ufebs;

namespace beltatra.Gate.SAX
{
    /// <summary>
    /// Internal message used as it is, with no envelope.
    /// </summary>
    public class EdProcessedMessage : UfebsGateProcessedMessage
    {
        /// <summary>
        /// Создает сообщение, обрабатываемое шлюзом, на базе потока, приходящего в шлюз.
        /// </summary>
        /// <param name="sourceMessage">Сообщение, обрабатываемое шлюзом.</param>        
        /// <param name="edInfo">Объект для инициализации информации о поступившем сообщении.</param>
        public EdProcessedMessage(UfebsGateMessage sourceMessage, DocInfo edInfo) : base(sourceMessage, new beltatra.Gate.ProcessingData.MessageProcessingData(sourceMessage.Filename, edInfo, obveza.Ufebs.Enums.DocSource.Internal))
        {
            // The document stream and the source stream are the same object, so reading one moves
            // the position of the other.
            EdStream = SourceStream;
        }
    }
}
