/*
 * Enumerations of transport protocols and authentication protocols.
 */
namespace obveza.Transport
{
    public enum Protocol
    {
        HTTP,
        MQ
    };

    public enum AuthProtocol
    {
        Telnet,
        HTTP
    };
}
