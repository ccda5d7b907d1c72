/*
 * Base for MQ readers and writers. The constructor parses the URI into MqParameters and builds
 * connection parameters, rejecting the URI when host, channel, queue manager or queue is missing.
 * Every operation runs through callMethodWithConnection, which holds one lock and lets the
 * connector make or restore the connection. On any MqException it closes the connection and
 * rethrows, so the next call reconnects. Derived classes must set Connector and an input or output
 * queue before the first call.
 */
using obveza.Crypto;
using obveza.Logs;
using obveza.Mq;
using obveza.Transport.Properties;

namespace obveza.Transport.ClientMqInteraction.Transport
{
    public class MqTransport
    {
        protected AMqConnector Connector { get; set; }
        protected IMqConnection Connection;
        protected MqParameters UriParameters;
        public MqConnectionParameters ConnectionParameters { get; protected set; }

        public string UriSource => ConnectionParameters.ConnectionName;
        protected readonly object ConnectionLock = new object();

        protected MqTransport(string uri)
        {
            UriParameters = new MqParameters(uri);
            FillConnectionParameters();
        }

        protected delegate void ConnectionCall();

        protected void callMethodWithConnection(ConnectionCall connection_call_method)
        {
            lock (ConnectionLock)
            {
                try
                {
                    // Connection is passed by ref so the connector can create or replace the
                    // shared connection.
                    Connector.makeConnection(ConnectionParameters, ref Connection);
                    connection_call_method();
                }
                catch (MqException)
                {
                    close();
                    throw;
                }
            }
        }

        public void close()
        {
            lock (ConnectionLock)
            {
                if (Connection != null)
                {
                    // The field is cleared before Dispose, so the next call starts without the old
                    // connection even if Dispose throws.
                    var connectionToDispose = Connection;
                    Connection = null;
                    connectionToDispose.Dispose();
                }
            }
        }

        private void FillConnectionParameters()
        {
            // All four values are required; Port and the reply values are copied without checks.
            if (string.IsNullOrEmpty(UriParameters.Host) || string.IsNullOrEmpty(UriParameters.Channel) ||
                string.IsNullOrEmpty(UriParameters.QM) || string.IsNullOrEmpty(UriParameters.Queue))
            {
                throw new TransportException(Resources.trnsWrongWMQParamsException);
            }

            ConnectionParameters = new MqConnectionParameters
            {
                Host = UriParameters.Host,
                Port = UriParameters.Port,
                ChannelName = UriParameters.Channel,
                QueueManager = UriParameters.QM,
                ReplyQueueManager = UriParameters.QMReply,
                ReplyQueue = UriParameters.QueueReply,
                ReportType = MQC.MQRO_NONE,
                InputQueue = null,
                OutputQueue = null,
                ConnectionType = MqConnectionType.SelfSigned
            };
        }
    }
}
