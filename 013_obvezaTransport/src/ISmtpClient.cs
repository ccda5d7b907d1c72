/*
 * Sends one mail from a sender to a recipients string, with a subject and a body.
 */
namespace obveza.Transport
{
    public interface ISmtpClient
    {
        void Send(string from, string recipients, string subject, string body);
    }
}
