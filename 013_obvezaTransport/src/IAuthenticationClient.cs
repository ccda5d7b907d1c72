/*
 * Contract for a client that connects to get a stream, exposes an Available count and closes.
 */
using System.IO;
using obveza.Crypto;

namespace obveza.Transport
{
    internal interface IAuthenticationClient
    {
        int Available { get; }
        Stream Connect();
        void Close();
    }
}
