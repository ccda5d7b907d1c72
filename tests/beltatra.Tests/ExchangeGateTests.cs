/*
 * Runs the exchange gate end to end against an SvkHttpServer on a free loopback port and, for
 * errors, a netDumbster SMTP sink. Setup writes beltatra.cfg with svk- and ntf- keys and opens the
 * storages. Doc puts ED501 documents into the Input storage. BeltatraGate works in the background,
 * so each test waits with SpinWait until the expected records appear, then stops the gate and
 * checks the storages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Gate;
using beltatra.Stg;
using beltatra.Stg.File;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using netDumbster.smtp;
using obveza.Transport;
using obveza.Ufebs.Enums;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class ExchangeGateTests : IDisposable
	{
		/// <summary>
		/// xUnit calls Dispose after each test, so the storages are closed even when an assert
		/// fails.
		/// </summary>
		public void Dispose()
		{
			BeltatraStg.Done(null);
		}

		/// <summary>
		/// Port 0 lets the system pick a free port, which is read back and released for the test to
		/// use.
		/// </summary>
		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>A new install tree whose beltatra.cfg has the [Exchange] section, with the storages open.</summary>
		static void Setup(int port, string keys)
		{
			Directories.Root = Path.Combine(Path.GetTempPath(), "btexg" + Path.GetRandomFileName());
			Directory.CreateDirectory(Directories.Common.Cfg);
			File.WriteAllText(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"), "[Mode]\nMode = Debug\n[Exchange]\nsvk-Protocol = HTTP\nsvk-TimeOut = 10\n"
				+ $"svk-httpServerTo = 127.0.0.1:{port}/to\nsvk-httpServerFrom = 127.0.0.1:{port}/from\n" + keys);
			beltatraCfg.Init();
			BeltatraStg.Create(Path.GetDirectoryName(typeof(StorageFile).Assembly.Location));
			BeltatraStg.InitDocumentStg();
			BeltatraStg.InitMessageStg();
		}

		/// <summary>
		/// Inserts an ED501 from author 1111111111 with the given state and body, named no.501, and
		/// returns its storage id.
		/// </summary>
		static string Doc(string no, DocState state, string data)
		{
			var a = new StorageAttributes { EDAuthor = "1111111111", EDDate = "2024-03-04", EDNo = no, DocType = DocTypes.ED501, State = state, FileName = no + ".501" };
			return BeltatraStg.Storages.Input.Insert(Encoding.UTF8.GetBytes(data), a);
		}

		static StorageAttributes Attrs(IStorage storage, string id)
		{
			storage.SelectAttributes(id, out StorageAttributes a);
			return a;
		}

		[Fact]
		public void ReadyDocumentsGoToTheServerAndItsMessagesIntoTheReceivedStorage()
		{
			int port = FreePort();
			string box = Path.Combine(Path.GetTempPath(), "btsvk" + Path.GetRandomFileName());
			Setup(port, "");
			Directory.CreateDirectory(Directories.Common.Spr);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "install", "Spr", "swift.nsi"), Path.Combine(Directories.Common.Spr, "swift.nsi"));
			SwiftBic.Instance.Init();
			string opened = null;
			Action<string> onDay = day => opened = day;
			OpenDayUtils.ReceiveEd574ModeByReglament += onDay;
			// Only the Registered and ED514Ready documents are sent; the empty body is rejected
			// with 400, and the SyntaxChecked one must stay untouched.
			string sent = Doc("1", DocState.Registered, "<ED501/>"), empty = Doc("2", DocState.ED514Ready, ""), draft = Doc("3", DocState.SyntaxChecked, "<ED501/>");
			var ed574 = new MemoryStream();
			new EDSerializer().Serialize(ed574, new ED574 { DictionMode = "2", EDAuthor = "4525000000", EDDate = "2024-03-05", EDNo = "9" });
			using (new SvkHttpServer.SvkServer(port, box, "u", "p"))
			{
				// An ED574 is put into the server's from box before the gate starts; the gate must
				// store it as d.574, empty the box and raise ReceiveEd574ModeByReglament with its
				// date.
				new SvkHttpOutput($"svk-http://127.0.0.1:{port}/from", new GateParameters("peer", new SvkConfig { TimeOut = 10 })).Put("d.574", ed574.ToArray());
				BeltatraGate.Init();
				// SpinUntil returns false after 20 seconds instead of throwing, so a timeout shows
				// up as failed asserts below.
				SpinWait.SpinUntil(() => BeltatraStg.Storages.Received.Count == 1 && BeltatraStg.Storages.Send.Count == 2, 20000);
				BeltatraGate.Done();
			}
			OpenDayUtils.ReceiveEd574ModeByReglament -= onDay;

			// Sorting by EDNo puts the record of document 1 first and that of document 2 second.
			var records = BeltatraStg.Storages.Send.Find(null).Select(id => Attrs(BeltatraStg.Storages.Send, id)).OrderBy(a => a.EDNo).ToArray();
			Assert.Equal(new object[] { DocState.SendComplete, DocState.SendError }, records.Select(a => (object)a.State));
			// The server keeps the sent body under to/<MessageId>.
			Assert.Equal("<ED501/>", File.ReadAllText(Path.Combine(box, "to", records[0].MessageId)));
			Assert.Contains("400", records[1][StorageAttribute.Reason]);
			Assert.Equal(new[] { DocState.InputSendingComplete, DocState.Error, DocState.SyntaxChecked }, new[] { sent, empty, draft }.Select(id => Attrs(BeltatraStg.Storages.Input, id).State).ToArray());
			var received = Attrs(BeltatraStg.Storages.Received, BeltatraStg.Storages.Received.Find(null).Single());
			Assert.Equal(new object[] { DocState.PacketReceived, DocTypes.ED574, "d.574" }, new object[] { received.State, received.DocType, received.FileName });
			Assert.Empty(Directory.GetFiles(Path.Combine(box, "from")));
			Assert.Equal("2024-03-05", opened);
		}

		[Fact]
		public void RefusedConnectionLeavesTheDocumentReadyAndMailsTheError()
		{
			int port = FreePort(), smtp = FreePort();
			// Nothing listens on the HTTP port, so the connection is refused; the ntf- keys mail
			// that error to the sink.
			Setup(port, $"ntf-bSendOnError = True\nntf-bMsgOnMail = True\nntf-host = 127.0.0.1:{smtp}\nntf-from = arm@bank.test\nntf-addrErrorTo = admin@bank.test\n");
			string id = Doc("1", DocState.Registered, "<ED501/>");
			using (var sink = SimpleSmtpServer.Start(smtp))
			{
				BeltatraGate.Init();
				// Waits for the error mail, giving up after 20 seconds.
				SpinWait.SpinUntil(() => sink.ReceivedEmailCount == 1, 20000);
				BeltatraGate.Done();
				Assert.Equal("Exchange: Exchange error", sink.ReceivedEmail.Single().Headers["Subject"]);
				Assert.Contains($"127.0.0.1:{port}", sink.ReceivedEmail[0].MessageParts[0].BodyData);
			}
			// After the failure the document stays Registered and nothing is written to Send, so
			// it is still ready for the next attempt.
			Assert.Equal(DocState.Registered, Attrs(BeltatraStg.Storages.Input, id).State);
			Assert.Equal(0, BeltatraStg.Storages.Send.Count);
		}
	}
}
