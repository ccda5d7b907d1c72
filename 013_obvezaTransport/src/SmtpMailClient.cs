/*
 * Sends plain-text mail over SMTP. Host and port are read from the configuration on every send,
 * and credentials are used only when a user is set.
 */
using System.Net;
using System.Net.Mail;

namespace obveza.Transport
{
    /// <summary>Sends mail through the server NotificationConfig.host ("host[:port]", port 25 unless given).</summary>
    public class SmtpMailClient : ISmtpClient
    {
        private readonly NotificationConfig _config;

        public SmtpMailClient(NotificationConfig config)
        {
            _config = config;
        }

        /// <summary>Recipients are separated by commas.</summary>
        public void Send(string from, string recipients, string subject, string body)
        {
            // "relay:587" gives port 587 and "relay" alone gives port 25; a port that is not a
            // number throws.
            string[] hostPort = _config.host.Split(':');
            using (var client = new SmtpClient(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 25))
            {
                // Only user is tested; the decrypted user and the secure password form the
                // credentials.
                if (!string.IsNullOrEmpty(_config.user))
                    client.Credentials = new NetworkCredential(_config.DecryptedUser, _config.SecureStringPassword);
                client.Send(from, recipients, subject, body);
            }
        }
    }
}
