/*
 * Receives messages from one AMQP queue through a single receiver link, built on AmqpBase's
 * connection and session. Every read or delete first calls Init or InitAsync, which reopens the
 * connection, session and link as needed. Reads wait briefly while the queue is empty and longer
 * after a message has arrived. Each message is mapped to an AmqpReceivedItem that keeps the raw
 * message, so Delete can accept it later.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Amqp;
using Amqp.Framing;
using Amqp.Types;
using obveza.Crypto;
using obveza.Logs;
using obveza.Tools;
using obveza.Transport.Properties;
using obveza.Transport.ResultTypes;

namespace obveza.Transport.Amqp
{
    public interface IAmqpReader : IReaderBase
    {
        Task<ReceiveMessageResult> ReadFirstAsync();
        Task<bool> IsHostAvailableAsync();
        Task IsHostAvailableUnsafeAsync();
        void Close();
        Task CloseAsync();
    }

    public sealed class AmqpReader : AmqpBase, IAmqpReader
    {
        /// <summary>
        /// Credit is granted once per link in auto mode, letting the broker deliver up to this many
        /// messages ahead of Receive calls.
        /// </summary>
        private const int MESSAGE_CREDIT_COUNT_CREDIT = 1000;

        private static readonly TimeSpan _receivingTimeout = TimeSpan.FromMilliseconds(5000);
        private static readonly TimeSpan _minimalTimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Starts at 500 ms, becomes 5000 ms after a read that returns a message, and drops back to
        /// 500 ms after an empty read; for example, empty, empty, message, message waits 0.5, 0.5,
        /// 0.5 and 5 s.
        /// </summary>
        private TimeSpan _currentReceivingTimeout = _minimalTimeout;

        private IReceiverLink _receiver;

        public AmqpReader(Uri uri, GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter,
            IConnectionFactory connectionFactory) : base(uri, userNameGetter, passwordGetter, connectionFactory,
            $"receiver-link-{Guid.NewGuid():N}")
        {
        }

        public bool Delete(SourceItem item)
        {
            try
            {
                Init();
                // item must be an AmqpReceivedItem from this reader. Its message is accepted and
                // disposed. Any failure, including an item of another type, is logged and returned
                // as false.
                using (var message = (item as AmqpReceivedItem).Message)
                {
                    _receiver.Accept(message);
                }

                return true;
            }
            catch (Exception ex)
            {
                ObvezaLog.Print(LogMsgTypes.Err, "Delete", ex.Message);
                return false;
            }
        }

        public SourceItem ReadFirst(GetMessageDataResult result)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                Init();
                var message = _receiver.Receive(_currentReceivingTimeout);
                // Elapsed time covers Init and the whole receive wait, so an empty read reports
                // roughly the current timeout.
                result.TimeOfOperation = stopwatch.Elapsed;
                result.DataRead = message != null;
                // An empty read still yields a non-null item with no data, so callers test
                // DataRead, not null.
                var sourceItem = CreateSourceItem(message);
                _currentReceivingTimeout = result.DataRead ? _receivingTimeout : _minimalTimeout;
                return sourceItem;
            }
            catch (Exception e)
            {
                // Every failure, including one from Init, is wrapped in ObvezaException with the
                // connection-failed text.
                throw new ObvezaException(Resources.AmqpConnectionFailed, e);
            }
        }

        public async Task<ReceiveMessageResult> ReadFirstAsync()
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                await InitAsync();
                var message = await _receiver.ReceiveAsync(_currentReceivingTimeout);
                var result = new ReceiveMessageResult(CreateSourceItem(message))
                {
                    TimeOfOperation = stopwatch.Elapsed, DataRead = message != null
                };
                _currentReceivingTimeout = result.DataRead ? _receivingTimeout : _minimalTimeout;
                return result;
            }
            catch (Exception e)
            {
                throw new ObvezaException(Resources.AmqpConnectionFailed, e);
            }
        }

        private static SourceItem CreateSourceItem(Message message)
        {
            var result = new AmqpReceivedItem();
            if (message != null)
            {
                result.Message = message;
                result.Id = message.Properties?.MessageId;

                // Data is set only when the body is a byte array; other body types leave it null.
                result.Data = message.Body as byte[];
                object filename = null;
                // The file name is taken only when application properties exist and the value is a
                // string; otherwise Filename stays null.
                if (((DescribedMap) message.ApplicationProperties)?.Map.TryGetValue(AMQP_FILENAME_PROPERTY_NAME, out filename) ?? false)
                {
                    if (filename is string str)
                    {
                        result.Filename = str;
                    }
                }
            }

            return result;
        }

        #region TransportBase Members

        public override void Close()
        {
            // The link is closed first, then the base closes the session and the connection.
            _receiver?.Close();
            base.Close();
        }

        public override async Task CloseAsync()
        {
            if (_receiver != null)
            {
                await _receiver.CloseAsync();
            }
            await base.CloseAsync();
        }

        #endregion

        #region AmqpBase Members

        protected override void Init()
        {
            base.Init();
            InitReceiver();
        }

        protected override async Task InitAsync()
        {
            await base.InitAsync();
            InitReceiver();
        }

        private void InitReceiver()
        {
            // An open link is reused; a new one gets the link name fixed in the constructor, so a
            // reopened link keeps the same name.
            if (_receiver != null && _receiver.IsClosed == false)
            {
                return;
            }

            _receiver = _session.CreateReceiver(_linkName, _queueName);
            _receiver.SetCredit(MESSAGE_CREDIT_COUNT_CREDIT, CreditMode.Auto);
        }

        #endregion
    }
}
