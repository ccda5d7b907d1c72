/*
 * Common endpoint contract: a source URI, sync and async close, a boolean source check and an
 * async unsafe check, which throws on failure in AmqpReceiver.
 */
using System.Threading.Tasks;

namespace obveza.Transport
{
    public interface IMessageSource
    {
        string UriSource { get; }
        void Close();
        Task CloseAsync();
        bool CheckSource();
        Task CheckSourceUnsafeAsync();
    }
}
