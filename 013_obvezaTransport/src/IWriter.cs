/*
 * Writes one outgoing message and returns its send result.
 */
namespace obveza.Transport
{
    public interface IWriter

    {
        ASendResult Write(AOutcomingMessage item);
    }
}
