/*
 * Message source that puts a message object, raw bytes under a file name, or a named source file.
 */
namespace obveza.Transport
{
    public interface IMessageSender : IMessageSource
    {
        ASendResult Put(AOutcomingMessage item);
        ASendResult Put(string filename, byte[] data);
        ASendResult Put(string filename, string sourceFilename);
    }
}
