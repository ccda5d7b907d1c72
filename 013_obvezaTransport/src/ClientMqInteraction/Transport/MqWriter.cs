/*
 * Puts the given bytes on the URI's queue, used as the MQ output queue, with a fixed message
 * format. The Id returned by putMessage is stored on the item and in the result.
 */
using obveza.Crypto;
using obveza.Mq;
using obveza.Transport.Properties;

namespace obveza.Transport.ClientMqInteraction.Transport
{
    public class MqWriter : MqTransport
    {
        private const string MQ_MESSAGE_FORMAT = "OLDESID";

        public MqWriter(string uri) : base(uri)
        {
            Connector = new MqConnector();
            ConnectionParameters.OutputQueue = UriParameters.Queue;
        }

        public ClientMqSendResult Write(AOutcomingMessage item, byte[] data)
        {
            callMethodWithConnection(() =>
            {
                item.Id = Connection.putMessage(MQ_MESSAGE_FORMAT, data);
            });
            return new ClientMqSendResult() {Processed = true, Id = item.Id};
        }
    }
}
