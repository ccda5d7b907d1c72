/*
 * Runs the transport clients against servers started inside the test on free local ports: an AMQP
 * broker, a message queue kept in a folder named by an environment variable, an SVK HTTP server,
 * an HttpListener, a login host and an SMTP sink. The clients send, list, read and delete messages
 * and report the results through result objects or an alert. NetAuth logs in over HTTP or Telnet
 * and throws NetworkAuthentificationException when it fails. Each server is disposed at the end of
 * its using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using netDumbster.smtp;
using obveza.Crypto;
using obveza.Mq;
using obveza.Tools;
using obveza.Transport;
using obveza.Transport.Amqp;
using obveza.Transport.ClientMqInteraction.Transport;
using Xunit;

namespace beltatra.Tests
{
	public class TransportTests
	{
		/// <summary>
		/// Binding to port 0 lets the system choose a free port, which is read back after the
		/// listener is stopped.
		/// </summary>
		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string NewDir()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bt" + Path.GetRandomFileName())).FullName;
		}

		/// <summary>
		/// Collects alert text so that connection checks can be asserted on.
		/// </summary>
		class TextAlert : IAlert
		{
			public readonly StringBuilder Text = new StringBuilder();
			public void AddMessageText(string text) => Text.Append(text);
		}

		/// <summary>
		/// Replaces the decrypted credentials with plain settable properties, so tests can give the
		/// user and password directly.
		/// </summary>
		class PlainNetConfig : NetworkAuthenticationConfig
		{
			public override string DecryptedNetworkUser { get; set; }
			public override string DecryptedNetworkPassword { get; set; }
		}

		[Fact]
		public void AmqpSendsReceivesDeletesAndChecksTheBroker()
		{
			int port = FreePort();
			string authority = "127.0.0.1:" + port;
			var user = new GetPropertyWrapper(() => "guest");
			var pwd = new GetPropertyWrapper(() => "secret");
			using (new AmqpBroker.Broker(port, "guest", "secret"))
			{
				var sender = AmqpFactory.CreateMessageSender(authority, "in", false, true, user, pwd);
				// The receiver polls up to ten times until a read actually returns data. After
				// Delete, a new receiver finds the queue empty.
				Assert.True(sender.Put("a.xml", new byte[] { 1, 2, 3 }).Processed);
				sender.Close();

				var receiver = AmqpFactory.CreateMessageReceiver(authority, "in", false, true, user, pwd);
				GetMessageDataResult result = null;
				SourceItem item = null;
				for (int i = 0; i < 10 && result?.DataRead != true; i++)
					item = receiver.GetNextItem(out result);
				Assert.Equal(new byte[] { 1, 2, 3 }, item.Data);
				Assert.Equal("a.xml", item.Filename);
				receiver.Delete(item);
				receiver.Close();

				receiver = AmqpFactory.CreateMessageReceiver(authority, "in", false, true, user, pwd);
				receiver.GetNextItem(out result);
				Assert.False(result.DataRead);
				receiver.Close();

				// The message is written through AmqpWriter. result still holds the empty read
				// from just above, so the next loop polls until the new message arrives.
				var writer = new AmqpWriter(new Uri($"amqp://{authority}/in"), user, pwd, new Amqp.ConnectionFactory());
				writer.WriteAsync(new OutcomingMessage { Filename = "b.xml", Data = new byte[] { 4 } }).Wait();
				writer.Close();
				receiver = AmqpFactory.CreateMessageReceiver(authority, "in", false, false, user, pwd);
				for (int i = 0; i < 10 && result?.DataRead != true; i++)
					item = receiver.GetNextItem(out result);
				Assert.Equal("b.xml", item.Filename);
				receiver.Close();

				var alert = new TextAlert();
				// The check reports "is available" while the broker runs. A port with no broker,
				// taken after the broker is disposed, gives "unavailable".
				AmqpFactory.CheckConnection(authority, false, "guest", "secret", alert, CancellationToken.None).Wait();
				Assert.Contains("is available", alert.Text.ToString());
			}
			var refused = new TextAlert();
			AmqpFactory.CheckConnection("127.0.0.1:" + FreePort(), false, "guest", "secret", refused, CancellationToken.None).Wait();
			Assert.Contains("unavailable", refused.Text.ToString());
		}

		[Fact]
		public void AmqpTlsRefusesATrustedCertificateWithReportedErrors()
		{
			var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			// The first machine root certificate that verifies is used; First throws if there is
			// none. The private GetFactory(true) builds the TLS factory whose callback is tested.
			var trusted = store.Certificates.Cast<X509Certificate2>().First(c => c.Verify());
			var factory = (Amqp.ConnectionFactory)typeof(AmqpFactory).GetMethod("GetFactory", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { true });
			var check = factory.SSL.RemoteCertificateValidationCallback;
			// The callback accepts only when no policy errors are reported, so a name mismatch
			// refuses even a trusted certificate.
			Assert.True(check(null, trusted, null, SslPolicyErrors.None));
			Assert.False(check(null, trusted, null, SslPolicyErrors.RemoteCertificateNameMismatch));
		}

		[Fact]
		public void MqWritesBrowsesReadsAndDeletes()
		{
			string root = NewDir();
			// The environment variable gives the queue root, and the QM1 folder serves as the
			// queue manager named in the URI.
			Environment.SetEnvironmentVariable("MQ_STUB_ROOT", root);
			Directory.CreateDirectory(Path.Combine(root, "QM1"));
			var writer = new MqWriter("svk-mq://127.0.0.1:1414/SVRCONN/QM1/Q.SVK//");
			var sent = writer.Write(new OutcomingMessage(), new byte[] { 7 });
			writer.Write(new OutcomingMessage(), new byte[] { 8, 9 });
			Assert.True(sent.Processed);

			var reader = new MqReader("svk-mq://127.0.0.1/SVRCONN/QM1/Q.SVK");
			var listed = reader.BrowseAll();
			// BrowseAll lists messages in write order, with the id returned by the first write
			// first. The default format is "OLDESID".
			Assert.Equal(new[] { sent.Id, listed[1].Id }, listed.Select(i => i.Id));
			Assert.Equal("OLDESID", listed[0].Format);
			Assert.True(reader.Read(listed[0], new GetMessageDataResult()));
			Assert.Equal(new byte[] { 7 }, listed[0].Data);
			Assert.True(reader.Delete(listed[0]));
			var manager = (IBM.WMQ.MQQueueManager)OperTests.Get(OperTests.Get(reader, "Connection"), "QueueManager");
			// Deleting the same message a second time fails and leaves the queue manager
			// disconnected. ReadFirst still returns the next message afterwards, and returns null
			// once the queue is empty.
			Assert.False(reader.Delete(listed[0]));
			Assert.False(manager.IsConnected);
			var first = reader.ReadFirst(new GetMessageDataResult());
			Assert.Equal(new byte[] { 8, 9 }, first.Data);
			Assert.True(reader.Delete(first));
			Assert.Null(reader.ReadFirst(new GetMessageDataResult()));
			// A queue manager with no folder makes BrowseAll throw MqException.
			Assert.Throws<MqException>(() => new MqReader("svk-mq://127.0.0.1/SVRCONN/NOQM/Q").BrowseAll());
		}

		[Fact]
		public void SvkHttpPutsListsGetsAndDeletes()
		{
			int port = FreePort();
			// The server accepts user "u" with an empty password.
			using (new SvkHttpServer.SvkServer(port, NewDir(), "u", ""))
			{
				var gate = new GateParameters("svk", new SvkConfig { TimeOut = 10 });
				string uri = "svk-http://127.0.0.1:" + port + "/box";
				var output = new SvkHttpOutput(uri, gate);
				var envelope = new EnvelopeConfig { To = "BANK", From = "CLIENT" };
				// A message with an envelope is accepted and gets an id ending in ".msg". A plain
				// message with empty data is refused, and the HTTP 400 status appears in Msg.
				var sent = output.Put(new InfoToSvkMessage(envelope) { Format = "XMLEPD", Filename = "a.xml", Data = new byte[] { 5 } });
				Assert.True(sent.Processed, sent.Msg);
				Assert.EndsWith(".msg", sent.Id);
				var refused = output.Put(new OutcomingMessage { Format = "XMLEPD", Filename = "b.xml", Data = new byte[0] });
				Assert.False(refused.Processed);
				Assert.Contains("400", refused.Msg);

				var input = new SvkHttpInput(uri, gate);
				// Input returns the stored item, returns null once it is deleted, and still
				// reports the source as reachable.
				var item = input.GetNextItem(out var result);
				Assert.True(result.DataRead);
				Assert.Equal(new byte[] { 5 }, item.Data);
				Assert.Equal("a.xml", item.Filename);
				input.Delete(item);
				Assert.Null(input.GetNextItem(out result));
				Assert.True(input.CheckSource());
				input.Close();

				output.Put("c.xml", new byte[] { 1 });
				output.Put("d.xml", new byte[] { 2 });
				// The buffered input hands out c.xml and then d.xml. After c is deleted, browse
				// shows only d.
				var buffered = new BufferedSvkHttpInput(uri, gate);
				var c = buffered.GetNextItem(out result);
				buffered.Delete(c);
				var d = buffered.GetNextItem(out result);
				Assert.Equal(new[] { "c.xml", "d.xml" }, new[] { c.Filename, d.Filename });
				Assert.True(result.DataRead);
				Assert.Equal(new byte[] { 2 }, d.Data);
				Assert.Single(buffered.browse());

				// A plain HTTP login as "u" against the same server. The test expects it to return
				// without throwing.
				var web = new PlainNetConfig { AuthProtocol = AuthProtocol.HTTP, NetURL = "http://127.0.0.1:" + port + "/login", AuthTimeout = 10, DecryptedNetworkUser = "u" };
				NetAuth.Authenticate(web);
			}
		}

		[Fact]
		public void HttpLoginAnswersTheFirstOfSeveralOfferedSchemes()
		{
			int port = FreePort();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add($"http://127.0.0.1:{port}/");
				listener.Start();
				// Answers every request with 401, offering Basic and then NTLM, until the
				// Authorization header carries Basic for "u:". The loop ends when GetContext
				// throws after the listener is disposed.
				ThreadPool.QueueUserWorkItem(_ =>
				{
					try
					{
						for (;;)
						{
							var context = listener.GetContext();
							if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("u:")))
							{
								context.Response.StatusCode = 401;
								context.Response.AppendHeader("WWW-Authenticate", "Basic");
								context.Response.AppendHeader("WWW-Authenticate", "NTLM");
							}
							context.Response.Close();
						}
					}
					catch (Exception)
					{
						// the listener has stopped
					}
				});
				// The login has to pick Basic from the two offered schemes; returning without an
				// exception is the pass condition.
				NetAuth.Authenticate(new PlainNetConfig { AuthProtocol = AuthProtocol.HTTP, NetURL = $"http://127.0.0.1:{port}/login", AuthTimeout = 10, DecryptedNetworkUser = "u" });
			}
		}

		[Fact]
		public void TelnetLoginSucceedsOrReportsTheError()
		{
			// Port 0 lets the host choose its port, which is read back from Port.
			using (var host = new LoginHost.LoginHost(0, "u", "p"))
			{
				var cfg = new PlainNetConfig { AuthProtocol = AuthProtocol.Telnet, NetServer = "127.0.0.1", NetPort = host.Port.ToString(), AuthTimeout = 10, DecryptedNetworkUser = "u", DecryptedNetworkPassword = "p" };
				NetAuth.Authenticate(cfg);
				cfg.DecryptedNetworkPassword = "wrong";
				// A wrong password makes Authenticate throw, with a message containing "ERROR".
				var error = Assert.Throws<NetworkAuthentificationException>(() => NetAuth.Authenticate(cfg));
				Assert.Contains("ERROR", error.Message);
			}
		}

		[Fact]
		public void MailReachesTheSink()
		{
			int port = FreePort();
			using (var sink = SimpleSmtpServer.Start(port))
			{
				// The host is given as host:port. The sink should then hold exactly one mail with
				// the given subject.
				new SmtpMailClient(new NotificationConfig { host = "127.0.0.1:" + port }).Send("arm@bank.test", "admin@bank.test", "Connection", "up");
				Assert.Equal(1, sink.ReceivedEmailCount);
				Assert.Equal("Connection", sink.ReceivedEmail[0].Headers["Subject"]);
			}
		}
	}
}
