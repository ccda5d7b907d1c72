/*
 * Adapts an IAmqpReader to IMessageReceiver. It reads the next item, runs the optional data parser
 * only when a message was actually read, and replaces a null Filename with an empty string. Close,
 * Delete and the source checks go straight to the reader.
 */
using System.Threading.Tasks;
using obveza.Transport.ResultTypes;

namespace obveza.Transport.Amqp
{
    public sealed class AmqpReceiver : ASource, IMessageReceiver
    {
        private readonly IAmqpReader _reader;

        private readonly System.Action<SourceItem> _dataParser;

        public AmqpReceiver(string uri, IAmqpReader reader, System.Action<SourceItem> dataParser) : base(uri)
        {
            _reader = reader;
            _dataParser = dataParser;
        }

        public override void Close()
        {
            _reader.Close();
        }
        
        public override async Task CloseAsync()
        {
            await _reader.CloseAsync();
        }

        public SourceItem GetNextItem(out GetMessageDataResult result)
        {
            result = new GetMessageDataResult();
            var item = _reader.ReadFirst(result);
            if (result.DataRead)
            {
                _dataParser?.Invoke(item);
            }

            // This also applies to empty reads, so callers get a non-null Filename.
            if (item.Filename == null)
            {
                item.Filename = string.Empty;
            }

            return item;
        }

        public async Task<ReceiveMessageResult> GetNextItemAsync()
        {
            var result = await _reader.ReadFirstAsync();
            if (result.DataRead)
            {
                _dataParser?.Invoke(result.SourceItem);
            }

            if (result.SourceItem.Filename == null)
            {
                result.SourceItem.Filename = string.Empty;
            }

            return result;
        }

        public void Delete(SourceItem item)
        {
            // The reader's success flag is discarded; a failed delete is only logged inside
            // AmqpReader.
            _reader.Delete(item);
        }

        public override bool CheckSource()
        {
            // Blocks the calling thread for up to the 15 s host-check timeout.
            return _reader.IsHostAvailableAsync().GetAwaiter().GetResult();
        }
        
        public override async Task CheckSourceUnsafeAsync()
        {
            await _reader.IsHostAvailableUnsafeAsync().ConfigureAwait(false);
        }
    }
}
