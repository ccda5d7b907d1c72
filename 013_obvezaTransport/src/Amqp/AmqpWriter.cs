/*
 * Sends messages to one AMQP queue through a single sender link, built on AmqpBase's connection
 * and session, with blocking and asynchronous variants. Each send first reopens the connection,
 * session and link as needed. It then puts the bytes in a Data body section and the file name in
 * the application property that AmqpReader reads back. On success it reports the item's Id as
 * processed; any failure is rethrown as ObvezaException.
 */
using System;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Amqp.Types;
using obveza.Tools;
using obveza.Crypto;
using obveza.Logs;
using obveza.Transport.Properties;

namespace obveza.Transport.Amqp
{
    public interface IAmqpWriter : IWriter
    {
        void Close();
    }

    public sealed class AmqpWriter : AmqpBase, IAmqpWriter
    {
        private ISenderLink _sender;

        public AmqpWriter(Uri uri, GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter,
            IConnectionFactory connectionFactory) : base(uri, userNameGetter, passwordGetter, connectionFactory,
            $"sender-link-{Guid.NewGuid():N}")
        {
        }

        public ASendResult Write(AOutcomingMessage item)
        {
            try
            {
                Init();
                // item.Data goes out unchanged as a single binary Data section, which AmqpReader
                // reads back as a byte[] body.
                using (var message = new Message() {BodySection = new Data() {Binary = item.Data}})
                {
                    message.ApplicationProperties = new ApplicationProperties();
                    ((DescribedMap)message.ApplicationProperties).Map.Add(AMQP_FILENAME_PROPERTY_NAME, item.Filename);
                    _sender.Send(message);
                }
                // The Id is the caller's own item Id, not a value from the broker.
                return new AmqpSendResult {Processed = true, Id = item.Id};
            }
            catch (Exception ex)
            {
                throw new ObvezaException(Resources.AmqpConnectionFailed, ex);
            }
        }

        public async Task<ASendResult> WriteAsync(AOutcomingMessage item)
        {
            try
            {
                await InitAsync();
                using (var message = new Message() {BodySection = new Data() {Binary = item.Data}})
                {
                    // The file name travels as an application property, as in Write.
                    message.ApplicationProperties = new ApplicationProperties();
                    ((DescribedMap)message.ApplicationProperties).Map.Add(AMQP_FILENAME_PROPERTY_NAME, item.Filename);
                    await _sender.SendAsync(message);
                }

                return new AmqpSendResult {Processed = true, Id = item.Id};
            }
            catch (Exception ex)
            {
                throw new ObvezaException(Resources.AmqpConnectionFailed, ex);
            }
        }

        #region TransportBase Members

        public override void Close()
        {
            // The link is closed before the base closes the session and the connection.
            _sender?.Close();
            base.Close();
        }
        
        public override async Task CloseAsync()
        {
            if (_sender != null)
            {
                await _sender.CloseAsync();
            }
            await base.CloseAsync();
        }

        #endregion

        #region AmqpBase Members

        protected override void Init()
        {
            base.Init();
            InitSender();
        }

        protected override async Task InitAsync()
        {
            await base.InitAsync();
            InitSender();
        }

        private void InitSender()
        {
            // A new link reuses the name fixed in the constructor.
            if (_sender == null || _sender.IsClosed)
            {
                _sender = _session.CreateSender(_linkName, _queueName);
            }
        }
        #endregion
    }
}
