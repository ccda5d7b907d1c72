/*
 * Message source that hands out the next item, either blocking or asynchronously, and deletes
 * items.
 */
using System.Threading.Tasks;
using obveza.Transport.ResultTypes;

namespace obveza.Transport
{
    public interface IMessageReceiver : IMessageSource
    {
        SourceItem GetNextItem(out GetMessageDataResult result);
        Task<ReceiveMessageResult> GetNextItemAsync();
        void Delete(SourceItem item);
    }
}
