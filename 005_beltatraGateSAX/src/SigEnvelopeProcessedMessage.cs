using cos.Ufebs;
using System.IO;

namespace beltatra.Gate.SAX
{
    public class SigEnvelopeProcessedMessage : UfebsGateProcessedMessage
    {
        public obveza.Ufebs.Envelope.SigEnvelope Envelope { get; private set; }

        /// <summary>
        /// Создает сообщение, обрабатываемое шлюзом, на базе потока, приходящего в шлюз.
        /// </summary>
        /// <param name="sourceMessage">Сообщение, обрабатываемое шлюзом.</param>        
        /// <param name="edInfo">Объект для инициализации информации о поступившем сообщении.</param>
        public SigEnvelopeProcessedMessage(UfebsGateMessage sourceMessage, DocInfo edInfo) : base(sourceMessage, new beltatra.Gate.ProcessingData.MessageProcessingData(sourceMessage.Filename, edInfo, obveza.Ufebs.Enums.DocSource.BELTATRA))
        {
            // The detected encoding of the incoming stream is kept as the final encoding for this
            // message.
            ProcessingData.FinalEncoding = obveza.Ufebs.BaseDocInquirer.GetStreamEncoding( sourceMessage.InputStream);
        }

        /// <summary>
        /// Создает сообщение SAX, вложенное в SigEnvelope, на основе родительского сообщения.
        /// </summary>
        /// <param name="parentMessage">Родительское сообщение, на базе которого создается вновь созданный объект.</param>        
        public SigEnvelopeProcessedMessage(EdProcessedMessage parentMessage) : base(parentMessage)
        {
            // The wrapped message keeps the original internal stream as its document; only
            // SourceStream is replaced by the envelope below.
            EdStream = base.SourceStream;

            SourceStream.Seek(0, SeekOrigin.Begin);
            byte[] signedRaw = new byte[base.SourceStream.Length];
            // The cast to int limits this copy to streams under 2 GB; a single Read call is relied
            // on to fill the whole buffer.
            SourceStream.Read(signedRaw, 0, (int)SourceStream.Length);

            ProcessingData.SigEnvelope = Utils.MakeSigEnvelope(signedRaw);
            // The envelope is serialized to a new stream, which becomes what the gateway sends
            // onward; it is rewound so readers start at its beginning.
            base.SourceStream = Utils.MakeSigEnvelopeStream(ProcessingData.SigEnvelope);
            base.SourceStream.Seek(0, SeekOrigin.Begin);
        }

        public void parseSigEnvelope(IAuthorizationCodeController kaChecker)
        {
            Envelope = new obveza.Ufebs.Envelope.SigEnvelope();
            EdStream = new MemoryStream();
            Envelope.Object = EdStream;
            Envelope.Load(SourceStream);
            // The authorization code is checked against the exact bytes unpacked from the
            // envelope, before the document is parsed.
            kaChecker.checkKA(((MemoryStream)EdStream).ToArray(), Envelope.KA);
            DocInfo edInfo = DocInquirer.GetStreamInfo(EdStream);
            // Processing data is rebuilt from the enclosed document, keeping only the original
            // source file name.
            ProcessingData = new beltatra.Gate.ProcessingData.MessageProcessingData(ProcessingData.SourceFilename, edInfo, obveza.Ufebs.Enums.DocSource.BELTATRA);
        }
    }
}
