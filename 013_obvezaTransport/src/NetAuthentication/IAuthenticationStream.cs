/*
 * Disposable stream that reads a response as text and sends an answer taken from a property
 * getter.
 */
using System;
using obveza.Crypto;
using System.Net.Security;
using System.Net.Sockets;

namespace obveza.Transport.NetAuthentication
{
    internal interface IAuthenticationStream : IDisposable
    {
        string GetResponse();
        void SendAnswer(GetPropertyWrapper answer);
    }
}
