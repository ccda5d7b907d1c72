/*
 * Shared base for AMQP queue endpoints. The constructor checks the URI and turns it into a broker
 * address and a queue name. The Init methods open or reopen one connection and one session, which
 * derived readers and writers reuse for their links. On any failure InitAsync closes both and
 * rethrows, so the next call starts over. IsHostAvailableUnsafeAsync races InitAsync against a
 * timeout, and IsHostAvailableAsync maps any failure to false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amqp;
using obveza.Crypto;
using obveza.Transport.Properties;

namespace obveza.Transport.Amqp
{
    public abstract class AmqpBase
    {
        public const int QUEUE_SEGMENT_NUMBER = 1;
        public const int AMQP_URI_SEGMENT_QUANTITY = 2;
        public const string AMQP_SCHEME = "amqp";
        public const string AMQP_SSL_SCHEME = "amqps";
        public const string AMQP_FILENAME_PROPERTY_NAME = "CamelFileName";

        /// <summary>
        /// Milliseconds that IsHostAvailableUnsafeAsync waits for InitAsync before it reports a
        /// timeout.
        /// </summary>
        private const int CONNECTION_TIMEOUT = 15000;

        private static readonly HashSet<string> _validProtocolScheme = new HashSet<string>
        {
            AMQP_SCHEME, AMQP_SSL_SCHEME
        };

        private readonly IConnectionFactory _connectionFactory;
        protected readonly string _queueName;
        protected readonly string _linkName;
        protected ISession _session;
        private IConnection _connection;
        private readonly Address _amqpAddress;

        protected AmqpBase(Uri uri, GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter,
            IConnectionFactory connectionFactory, string linkName)
        {
            if (_validProtocolScheme.Contains(uri.Scheme.ToLowerInvariant()) == false ||
                uri.Segments.Length != AMQP_URI_SEGMENT_QUANTITY)
            {
                throw new TransportException(string.Format(Resources.trnsWrongUriUsageException, uri));
            }

            _connectionFactory = connectionFactory;
            _linkName = linkName;
            _queueName = uri.Segments[QUEUE_SEGMENT_NUMBER];
            _amqpAddress = new Address(uri.Host, uri.Port, userNameGetter.Get, passwordGetter.Get, "/", uri.Scheme);
        }

        public virtual void Close()
        {
            _session?.Close();
            _connection?.Close();
        }

        public virtual async Task CloseAsync()
        {
            if (_session != null)
            {
                await _session.CloseAsync();
            }

            if (_connection != null)
            {
                await _connection.CloseAsync();
            }
        }

        protected virtual void Init()
        {
            InitAsync().GetAwaiter().GetResult();
        }

        protected virtual async Task InitAsync()
        {
            try
            {
                // Only a missing or closed connection or session is recreated, so Init can run
                // before every operation.
                if (_connection == null || _connection.IsClosed)
                {
                    _connection = await _connectionFactory.CreateAsync(_amqpAddress);
                }

                if (_session == null || _session.IsClosed)
                {
                    _session = _connection.CreateSession();
                }
            }
            catch
            {
                await CloseAsync();
                throw;
            }
        }

        public async Task<bool> IsHostAvailableAsync()
        {
            try
            {
                await IsHostAvailableUnsafeAsync().ConfigureAwait(false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task IsHostAvailableUnsafeAsync()
        {
            var connectionTask = Task.Run(async () => await InitAsync());
            var delayTask = Task.Delay(CONNECTION_TIMEOUT);
            await Task.WhenAny(connectionTask, delayTask).ConfigureAwait(false);
            // Checked before the connection result, so once the delay has finished the call
            // reports a timeout even if the connection also completed.
            if (delayTask.IsCompleted)
            {
                throw new TimeoutException();
            }

            if (connectionTask.Exception != null)
            {
                // Throws the task's AggregateException as is; AmqpFactory.CheckConnection unwraps
                // it with GetBaseException.
                throw connectionTask.Exception;
            }
        }
    }
}
