/*
 * Builds AMQP message receivers and senders, either from a URI or from an authority plus a queue
 * name, and runs a connection check that reports its outcome to an alert target. Two lazily
 * created, process-wide connection factories share the same TCP and frame settings. The TLS
 * factory is also set to validate the broker certificate and to use the SASL EXTERNAL profile.
 * Each receiver pairs an AmqpReader with an AmqpReceiver, and each sender pairs an AmqpWriter with
 * an AmqpSender. UriHelpers builds the reader or writer URI with "***" as user name and password,
 * while the real credentials travel in the getter objects.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Amqp;
using Amqp.Sasl;
using obveza.Crypto;
using obveza.Tools;
using obveza.Transport.Extensions;
using obveza.Transport.Helpers;
using obveza.Transport.Properties;

namespace obveza.Transport.Amqp
{
    /// <summary>
    /// https://github.com/oasis-tcs/amqp-bindmap/blob/master/jms/MAPPING.md
    /// </summary>
    public static class AmqpFactory
    {
        /// <summary>
        /// CreateFactory applies these to both factories: Nagle disabled, a 16 KiB send buffer, a
        /// 10 s send timeout and a 64 KiB maximum AMQP frame.
        /// </summary>
        private const int TCP_SEND_BUFFER_SIZE = 16 * 1024;
        private const int TCP_SEND_TIMEOUT = 10000;
        private const int AMQP_MAX_FRAME_SIZE = 64 * 1024;

        private const string SENSITIVE_DATA_BLANK = "***";

        /// <summary>
        /// Both lazies call CreateFactory, so they start identical; only the second gets TLS
        /// settings, added by GetFactory on its first use.
        /// </summary>
        private static readonly Lazy<ConnectionFactory> _connectionFactoryLazy = new Lazy<ConnectionFactory>(CreateFactory);
        private static readonly Lazy<ConnectionFactory> _sslConnectionFactoryLazy = new Lazy<ConnectionFactory>(CreateFactory);

        private static ConnectionFactory CreateFactory()
        {
            var result = new ConnectionFactory();
            result.TCP.NoDelay = true;
            result.TCP.SendBufferSize = TCP_SEND_BUFFER_SIZE;
            result.TCP.SendTimeout = TCP_SEND_TIMEOUT;
            result.AMQP.MaxFrameSize = AMQP_MAX_FRAME_SIZE;
            return result;
        }

        private static ConnectionFactory GetFactory(bool isSslEnabled)
        {
            if (isSslEnabled == false)
            {
                return _connectionFactoryLazy.Value;
            }

            // IsValueCreated is read before Value, so InitSsl runs only on the call that first
            // creates the TLS factory, and later calls get it already configured.
            if (_sslConnectionFactoryLazy.IsValueCreated == false)
            {
                InitSsl(_sslConnectionFactoryLazy.Value);
            }

            return _sslConnectionFactoryLazy.Value;
        }

        private static void InitSsl(ConnectionFactory connectionFactory)
        {
            var sslSettings = connectionFactory.SSL;
            // The broker certificate is accepted only when the stream reports no errors (host name
            // included) and its chain verifies on this machine.
            sslSettings.RemoteCertificateValidationCallback += (sender, brokerCertificate, chain, errors) =>
            {
                var certificate = new X509Certificate2(brokerCertificate);
                return errors == SslPolicyErrors.None && certificate.Verify();
            };
            // EXTERNAL makes the SASL exchange take its identity from the TLS layer.
            connectionFactory.SASL.Profile = SaslProfile.External;
        }

        public static IMessageReceiver CreateMessageReceiver(string uri, bool iSslEnabled, bool useDime,
            GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter)
        {
            // The raw uri string goes to AmqpReceiver, while the rebuilt sourceUri goes to
            // AmqpReader.
            var sourceUri = UriHelpers.CreateUri(uri, iSslEnabled, SENSITIVE_DATA_BLANK, SENSITIVE_DATA_BLANK);
            return BuildMessageReceiver(uri, iSslEnabled, useDime, userNameGetter, passwordGetter, sourceUri);
        }

        public static IMessageReceiver CreateMessageReceiver(string authority, string queueName, bool iSslEnabled,
            bool useDime, GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter)
        {
            var sourceUri = UriHelpers.CreateAmqpUri(authority, queueName, iSslEnabled, SENSITIVE_DATA_BLANK, SENSITIVE_DATA_BLANK);
            // Here the receiver gets the rebuilt URI's string instead of a caller string.
            return BuildMessageReceiver(sourceUri.ToString(), iSslEnabled, useDime, userNameGetter, passwordGetter, sourceUri);
        }

        public static IMessageSender CreateMessageSender(string uri, bool iSslEnabled, bool useDime, GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter)
        {
            var targetUri = UriHelpers.CreateUri(uri, iSslEnabled, SENSITIVE_DATA_BLANK, SENSITIVE_DATA_BLANK);
            return BuildMessageSender(uri, iSslEnabled, useDime, userNameGetter, passwordGetter, targetUri);
        }

        public static IMessageSender CreateMessageSender(string authority, string queueName, bool iSslEnabled,
            bool useDime, GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter)
        {
            var targetUri = UriHelpers.CreateAmqpUri(authority, queueName, iSslEnabled, SENSITIVE_DATA_BLANK, SENSITIVE_DATA_BLANK);
            return BuildMessageSender(targetUri.ToString(), iSslEnabled, useDime, userNameGetter, passwordGetter, targetUri);
        }

        private static IMessageReceiver BuildMessageReceiver(string uri, bool iSslEnabled, bool useDime,
            GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter, Uri sourceUri)
        {
            // When useDime is false the parser is null, and received bytes pass through unchanged.
            var dataParser = useDime ? new Action<SourceItem>(item => item.UnwrapBytes()) : null;
            var connectionFactory = GetFactory(iSslEnabled);
            var reader = new AmqpReader(sourceUri, userNameGetter, passwordGetter, connectionFactory);
            return new AmqpReceiver(uri, reader, dataParser);
        }

        private static IMessageSender BuildMessageSender(string uri, bool iSslEnabled, bool useDime,
            GetPropertyWrapper userNameGetter, GetPropertyWrapper passwordGetter, Uri sourceUri)
        {
            var connectionFactory = GetFactory(iSslEnabled);
            // When useDime is set, each outgoing message is wrapped with WrapBytesForClient before
            // AmqpWriter sends it.
            var dataPreparer = useDime ? new Action<AOutcomingMessage>(item => item.WrapBytesForClient()) : null;
            var writer = new AmqpWriter(sourceUri, userNameGetter, passwordGetter, connectionFactory);
            return new AmqpSender(uri, writer, dataPreparer);
        }

        /// <summary>
        /// Probes a broker by opening a receiver on a fresh random queue name without DIME
        /// handling. It writes the checking text to messageTarget, then either the available text
        /// or the unavailable text followed by the error message.
        /// </summary>
        public static async Task CheckConnection(string authority, bool isSslEnabled, string userName, string password, IAlert messageTarget,
            CancellationToken cancellationSourceToken)
        {
            IMessageReceiver messageReceiver = null;
            string resultText;

            try
            {
                AddAlertText(string.Format(Resources.SvkHTTPConnCheckingText, authority), messageTarget, cancellationSourceToken);
                // The "N" format gives the GUID as 32 hex digits with no hyphens.
                messageReceiver = CreateMessageReceiver(authority, $"{Guid.NewGuid():N}", isSslEnabled, false, 
                    new GetPropertyWrapper(() => userName), 
                    new GetPropertyWrapper(() => password));
                await messageReceiver.CheckSourceUnsafeAsync();
                resultText = string.Format(Resources.HostAvailable, authority);
            }
            catch (AggregateException ex)
            {
                // The AggregateException from IsHostAvailableUnsafeAsync is reduced to its
                // innermost exception, so the message names the underlying cause.
                resultText = string.Format(Resources.HostUnavailable, authority) + " " + ex.GetBaseException().Message;
            }
            catch (Exception ex)
            {
                resultText = string.Format(Resources.HostUnavailable, authority) + " " + ex.Message;
            }
            finally
            {
                messageReceiver?.CloseAsync();
            }

            AddAlertText(resultText, messageTarget, cancellationSourceToken);
        }

        private static void AddAlertText(string message, IAlert messageTarget, CancellationToken cancellationSourceToken)
        {
            // Once cancellation is requested every later message, including the final result, is
            // dropped silently; nothing is thrown.
            if (cancellationSourceToken.IsCancellationRequested)
            {
                return;
            }

            messageTarget.AddMessageText(message);
            // Each message is followed by a separate newline entry.
            messageTarget.AddMessageText(Environment.NewLine);
        }
    }
}
