using obveza.IbmMqTransport;
using obveza.Mq;

namespace obveza.Transport.ClientMqInteraction.Transport
{
    /// <summary>Connects through the IBM MQ client (008) when there is no live connection.</summary>
    public class MqConnector : AMqConnector
    {
        public override void makeConnection(MqConnectionParameters parameters, ref IMqConnection connection)
        {
            if (connection != null && connection.Connected)
                return;
            connection?.Dispose();
            connection = null;
            connection = new MqmDnetConnection(parameters);
        }
    }

    /// <summary>The CMQC values this library uses.</summary>
    internal static class MQC
    {
        public const int MQRC_NO_MSG_AVAILABLE = 2033;
        public const int MQRO_NONE = 0;
    }
}
