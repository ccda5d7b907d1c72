/*
 * Shared transport types: result and settings holders, exceptions, and base classes for message
 * sources and senders. ASource keeps a URI and checks that it is reachable with a TCP connect.
 * AMessageSender turns a filename plus bytes, or a filename plus a file path, into an
 * OutcomingMessage for the subclass's Put. DataParsers reads such a message's bytes back from
 * memory or from the file, and UriHelpers builds AMQP addresses with scheme, user info and a
 * default port.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace obveza.Transport
{
    public class GetMessageDataResult
    {
        public bool DataRead { get; set; }
        /// <summary>
        /// Duration of the read, measured with a Stopwatch by the readers.
        /// </summary>
        public TimeSpan TimeOfOperation { get; set; }
    }

    /// <summary>Settings of one gate: its name and its SVK channel.</summary>
    public class GateParameters
    {
        public GateParameters(string name, SvkConfig svkParameters)
        {
            Name = name;
            SvkParameters = svkParameters;
        }

        public string Name { get; }
        public SvkConfig SvkParameters { get; }
    }

    /// <summary>Envelope of a message to the SVK.</summary>
    public class EnvelopeConfig
    {
        public string To { get; set; }
        public string From { get; set; }
        public string Priority { get; set; }
        public bool PriorityFixed { get; set; }
        public bool UseAckRequest { get; set; }
    }

    public class TransportException : Exception
    {
        public TransportException(string message) : base(message)
        {
        }
    }

    public class NetworkAuthentificationException : Exception
    {
        public NetworkAuthentificationException(string message) : base(message)
        {
        }
    }

    public abstract class NetworkAuthentication
    {
        protected readonly NetworkAuthenticationConfig _networkAuthenticationConfig;

        protected NetworkAuthentication(NetworkAuthenticationConfig networkAuthenticationConfig)
        {
            _networkAuthenticationConfig = networkAuthenticationConfig;
        }

        public abstract void Authenticate();
    }

    /// <summary>
    /// A queue or server named by a URI. The default check opens a TCP connection to the URI's host and port.
    /// </summary>
    public abstract class ASource : IMessageSource
    {
        private readonly string _uri;

        protected ASource(string uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Virtual so that a receiver can report another address; the SVK receiver reports its
        /// reader's address.
        /// </summary>
        public virtual string UriSource => _uri;

        public abstract void Close();

        /// <summary>
        /// Runs the synchronous Close on a thread-pool thread.
        /// </summary>
        public virtual Task CloseAsync()
        {
            return Task.Run(() => Close());
        }

        /// <summary>
        /// Any exception, such as a malformed URI or a refused connection, gives false.
        /// </summary>
        public virtual bool CheckSource()
        {
            try
            {
                CheckSourceUnsafeAsync().GetAwaiter().GetResult();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Throws on failure. The connection is closed again as soon as it succeeds, because only
        /// reachability is tested.
        /// </summary>
        public virtual async Task CheckSourceUnsafeAsync()
        {
            var uri = new Uri(UriSource);
            using (var client = new TcpClient())
            {
                await client.ConnectAsync(uri.Host, uri.Port);
            }
        }
    }

    public abstract class AMessageSender : ASource, IMessageSender
    {
        protected AMessageSender(string uri) : base(uri)
        {
        }

        public abstract ASendResult Put(AOutcomingMessage item);

        public ASendResult Put(string filename, byte[] data)
        {
            return Put(new OutcomingMessage { Filename = filename, Data = data });
        }

        /// <summary>The file's bytes are read when the message is sent.</summary>
        public ASendResult Put(string filename, string sourceFilename)
        {
            // The path travels in Id with DataInFile set, and DataParsers.GetBytesData reads it
            // when the message is sent.
            return Put(new OutcomingMessage { Filename = filename, Id = sourceFilename, DataInFile = true });
        }
    }
}

namespace obveza.Transport.ResultTypes
{
    public class ReceiveMessageResult : GetMessageDataResult
    {
        public ReceiveMessageResult(SourceItem sourceItem)
        {
            SourceItem = sourceItem;
        }

        public SourceItem SourceItem { get; }
    }
}

namespace obveza.Transport.Helpers
{
    public static class DataParsers
    {
        /// <summary>The message's data, or the bytes of the file its Id names when DataInFile is set.</summary>
        public static byte[] GetBytesData(AOutcomingMessage item)
        {
            // With DataInFile set, Id is a file path, and the whole file is read into memory.
            return item.DataInFile ? File.ReadAllBytes(item.Id) : item.Data;
        }
    }

    public static class UriHelpers
    {
        public const int AmqpPort = 5672;
        public const int AmqpsPort = 5671;

        /// <summary>The URI with the scheme amqp or amqps, the given user info and an explicit port.</summary>
        public static Uri CreateUri(string uri, bool ssl, string user, string pwd)
        {
            var builder = new UriBuilder(uri) { Scheme = ssl ? "amqps" : "amqp", UserName = user, Password = pwd };
            // A port of -1 or 0 means the text gave none, so 5671 is used for amqps and 5672 for
            // amqp.
            if (builder.Port <= 0)
                builder.Port = ssl ? AmqpsPort : AmqpPort;
            return builder.Uri;
        }

        public static Uri CreateAmqpUri(string authority, string queue, bool ssl, string user, string pwd)
        {
            return CreateUri((ssl ? "amqps://" : "amqp://") + authority + "/" + queue, ssl, user, pwd);
        }
    }
}
