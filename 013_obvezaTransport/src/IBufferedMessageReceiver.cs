/*
 * Receiver that can list items, get the data for one item, and performAgain.
 */
using System.Collections.Generic;

namespace obveza.Transport
{
    public interface IBufferedMessageReceiver: IMessageReceiver
    {
        List<SourceItem> browse();

        GetMessageDataResult getData(SourceItem item);

        void performAgain();

    }
}
