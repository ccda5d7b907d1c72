/*
 * Writes an outgoing message while filling the given result, returns a success flag and exposes
 * its URI.
 */
namespace obveza.Transport
{
    public interface ISvkWriter
    {
        string UriSource { get; }

        bool write(AOutcomingMessage item, SvkSendResult result);
    }
}
