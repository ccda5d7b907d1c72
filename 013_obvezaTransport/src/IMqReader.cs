/*
 * IReaderBase covers deleting an item and reading the first one. IReader adds a source URI,
 * browsing every item and reading one item's data into a result, as MqReader implements.
 */
using obveza.Crypto;
using obveza.Transport.ClientMqInteraction.Transport;

namespace obveza.Transport
{
    public interface IReader: IReaderBase
    {
        string UriSource { get; }
        System.Collections.Generic.List<SourceItem> BrowseAll();
        bool Read(SourceItem item, GetMessageDataResult result);
    }

    public interface IReaderBase
    {
        bool Delete(SourceItem item);
        SourceItem ReadFirst(GetMessageDataResult result);
    }
}
