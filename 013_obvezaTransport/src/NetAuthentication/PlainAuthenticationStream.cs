/*
 * Text line exchange for network authentication over TCP. TcpAuthenticationClient opens the socket
 * with read and write timeouts, and PlainAuthenticationStream connects in its constructor. It then
 * reads whatever bytes have already arrived and writes ASCII answers, and disposing it closes the
 * client.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using obveza.Crypto;

namespace obveza.Transport.NetAuthentication
{
    internal class TcpAuthenticationClient : IAuthenticationClient
    {
        private readonly string _host;
        private readonly int _port;
        private readonly TcpClient _client;

        public TcpAuthenticationClient(string host, int port, int timeout)
        {
            _host = host;
            _port = port;
            // Both timeouts are in milliseconds and bound blocking reads and writes on the stream.
            _client = new TcpClient { ReceiveTimeout = timeout, SendTimeout = timeout };
        }

        /// <summary>
        /// Bytes received and not yet read; GetResponse sizes its buffer by this.
        /// </summary>
        public int Available => _client.Available;

        public Stream Connect()
        {
            _client.Connect(_host, _port);
            return _client.GetStream();
        }

        public void Close()
        {
            _client.Close();
        }
    }

    /// <summary>Line dialogue over the client's stream: reads what has arrived, writes answers ending in CR LF.</summary>
    internal class PlainAuthenticationStream : IAuthenticationStream
    {
        private readonly IAuthenticationClient _client;
        private readonly Stream _stream;

        public PlainAuthenticationStream(IAuthenticationClient client)
        {
            _client = client;
            _stream = client.Connect();
        }

        /// <summary>The text received so far, empty when nothing has arrived.</summary>
        public string GetResponse()
        {
            // There is no wait, so a reply that has not arrived yet gives an empty string and
            // callers must poll.
            var buffer = new byte[_client.Available];
            int read = buffer.Length > 0 ? _stream.Read(buffer, 0, buffer.Length) : 0;
            return Encoding.ASCII.GetString(buffer, 0, read);
        }

        public void SendAnswer(GetPropertyWrapper answer)
        {
            // The text of answer.Get is sent; non-ASCII characters become '?' under
            // Encoding.ASCII.
            var bytes = Encoding.ASCII.GetBytes(answer.Get + "\r\n");
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
