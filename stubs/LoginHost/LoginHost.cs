// Stand-in for the telnet-style network login service of the SVK network (a gateway's login port): a TcpListener on
// 127.0.0.1 that asks "Username:" and "Password:" and answers "Login SUCCESSFUL" or "Login ERROR".
// Run: LoginHost.exe PORT USER PASSWORD
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace LoginHost
{
    public sealed class LoginHost : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly string _user;
        private readonly string _password;

        public LoginHost(int port, string user, string password)
        {
            _user = user;
            _password = password;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Dialogue(client));
            }
        }

        private void Dialogue(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                writer.Write("Username: ");
                string user = reader.ReadLine();
                writer.Write("Password: ");
                string password = reader.ReadLine();
                writer.Write(user == _user && password == _password ? "Login SUCCESSFUL\r\n" : "Login ERROR\r\n");
                reader.ReadLine();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private static void Main(string[] args)
        {
            using (new LoginHost(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine("Login host on 127.0.0.1:" + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
