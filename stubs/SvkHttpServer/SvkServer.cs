// Stand-in for the SVK server's HTTP interface (the protocol of obveza.Transport.SvkMqInteraction.SvkHttp) and for
// the web page of the network login: an HttpListener on 127.0.0.1. Each path is a mailbox, a folder under the given
// folder with a file "<id>" per message (id "<ticks>-<guid>.msg") and "<id>.hdr" holding its format and name.
// /login asks for HTTP Basic authentication and answers 200 to the user and password given.
// Run: SvkHttpServer.exe PORT FOLDER USER PASSWORD
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SvkHttpServer
{
    public sealed class SvkServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly string _basicLogin;

        public SvkServer(int port, string folder, string user, string password)
        {
            _folder = folder;
            _basicLogin = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Answer(context.Response, 500, e.Message);
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            if (path == "login")
            {
                if (request.Headers["Authorization"] == _basicLogin)
                    Answer(response, 200, "logged in");
                else
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"svk\"");
                    Answer(response, 401, "login required");
                }
                return;
            }
            string file = Path.Combine(_folder, path);
            if (path.EndsWith(".msg"))
            {
                if (!File.Exists(file))
                    Answer(response, 404, "no message " + path);
                else if (request.HttpMethod == "DELETE")
                {
                    File.Delete(file);
                    File.Delete(file + ".hdr");
                }
                else
                    Answer(response, 200, File.ReadAllBytes(file));
            }
            else if (request.HttpMethod == "PUT" || request.HttpMethod == "POST")
            {
                if (request.ContentLength64 <= 0)
                {
                    Answer(response, 400, "the message is empty");
                    return;
                }
                string id = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N") + ".msg";
                Directory.CreateDirectory(file);
                using (var data = File.Create(Path.Combine(file, id)))
                {
                    request.InputStream.CopyTo(data);
                }
                File.WriteAllLines(Path.Combine(file, id + ".hdr"), new[] { request.Headers["X-Format"] ?? "", Uri.UnescapeDataString(request.Headers["X-Filename"] ?? "") });
                Answer(response, 200, id);
            }
            else
            {
                var list = new XElement("messages", (Directory.Exists(file) ? Directory.GetFiles(file, "*.msg") : new string[0])
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => new { Id = Path.GetFileName(f), Header = File.ReadAllLines(f + ".hdr") })
                    .Select(m => new XElement("message", new XAttribute("id", m.Id), new XAttribute("format", m.Header[0]), new XAttribute("name", m.Header[1]))));
                Answer(response, 200, list.ToString());
            }
        }

        private static void Answer(HttpListenerResponse response, int status, string text)
        {
            Answer(response, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerResponse response, int status, byte[] data)
        {
            response.StatusCode = status;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static void Main(string[] args)
        {
            using (new SvkServer(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                Console.WriteLine("SVK HTTP server on http://127.0.0.1:" + args[0] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
