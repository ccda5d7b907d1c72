/*
 * Each test drives the gate end to end. It writes a configuration, drops input files into one
 * exchange folder under a fresh temporary root, starts the gate, waits until the folder is empty
 * and stops the gate. The results are then read from three places: the input storage, the error
 * storage and the send folder. Stored signed envelopes are opened and their signature code is
 * checked over the exact document bytes before those bytes are deserialized. The constructor sets
 * up the root, the BIC reference files, the journal and the signature, using one self-signed key
 * made with openssl; Dispose closes storages, signature and journal in that order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using beltatra.Gate;
using beltatra.Stg;
using beltatra.Stg.File;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Sign;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Envelope;
using obveza.Ufebs.Handlers.Sign;
using Xunit;

// The journal, the signature and the storages are static: tests of other classes must not swap them under a running gate.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace beltatra.Tests
{
	/// <summary>
	/// Test classes in the same xUnit collection never run at the same time; OperFormsTests joins
	/// this collection too.
	/// </summary>
	[Collection("Directories.Root")]
	public class GateTests : IDisposable
	{
		/// <summary>
		/// A and B are listed in both reference files and Z is in neither, so Z is what the refusal
		/// cases use. Each BIC is 11 characters, which Mt splits as 8 plus 3. SO is the
		/// configuration head for the service-office mode.
		/// </summary>
		const string A = "AAAABBCCXXX", B = "DDDDEEFFXXX", Z = "ZZZZZZZZXXX", SO = "BeltatraWorkMode = ServiceOffice\nMode = IntegrationAutomaticHandling\n";
		/// <summary>
		/// A static initializer runs once per type, so openssl runs once per test run and every
		/// instance shares the same key file.
		/// </summary>
		static readonly string Key = MakeKey();
		/// <summary>
		/// Walks four levels up from the test output directory to the install tree, which holds the
		/// shipped schemas, hash map and reference files.
		/// </summary>
		static readonly string Install = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "install");
		/// <summary>
		/// Captured at construction so AssertRefused can look for a refusal reason in the journal
		/// the gate wrote to.
		/// </summary>
		readonly string _journal;

		public GateTests()
		{
			// A random root per instance gives each test empty storages and exchange folders.
			Directories.Root = Path.Combine(Path.GetTempPath(), "btgate" + Path.GetRandomFileName());
			Directory.CreateDirectory(Directories.Common.Spr);
			// The records tie UIS 1111111111 to A and 2222222222 to B, which is how the gate finds
			// a receiver's UIS from a BIC in these tests.
			string[] nsi = { "0000000000#2024-01-01#1", "1111111111#" + A + "#1#1#One", "2222222222#" + B + "#1#1#Two" };
			File.WriteAllLines(Path.Combine(Directories.Common.Spr, "swift.nsi"), nsi);
			// The service-office directory gets the same content; the MT service-office test later
			// overwrites it with the shipped file.
			File.WriteAllLines(Path.Combine(Directories.Common.Spr, "swiftso.nsi"), nsi);
			ObvezaLog.Init(new HashedMainLogsDirectory(Directories.Common.Log), "test", "test");
			_journal = ObvezaLog.LogFileName;
			// The password matches the -passout given to openssl in MakeKey.
			ObvezaSign.Init(true, Key, "pw");
		}

		public void Dispose()
		{
			BeltatraStg.Done(null);
			ObvezaSign.Done();
			ObvezaLog.Done();
		}

		static string MakeKey()
		{
			string dir = Path.Combine(Path.GetTempPath(), "btgatekey" + Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			// The first command makes a 30-day self-signed RSA 2048 certificate and key. The
			// second packs them into a PKCS#12 file; -legacy selects the older PKCS#12 encryption
			// algorithms.
			foreach (string args in new[] { $"req -x509 -newkey rsa:2048 -nodes -keyout {dir}/k.pem -out {dir}/c.pem -days 30 -subj /CN=Gate",
				$"pkcs12 -export -legacy -in {dir}/c.pem -inkey {dir}/k.pem -out {dir}/sign.pfx -passout pass:pw" })
				using (var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardError = true }))
				{
					// Draining standard error before waiting keeps openssl from blocking on a full
					// pipe.
					p.StandardError.ReadToEnd();
					p.WaitForExit();
				}
			return Path.Combine(dir, "sign.pfx");
		}

		/// <summary>Loads the configuration, the numbering and the directories as the start does.</summary>
		static void Configure(string cfg)
		{
			Directory.CreateDirectory(Directories.Common.Cfg);
			// The caller's text follows the [Mode] header, so it can open further sections of its
			// own. The client line binds A to UIS 1111111111 and workplace 01, which the
			// service-office tests expect on their records.
			File.WriteAllText(Path.Combine(Directories.Common.Cfg, "beltatra.cfg"), "[Mode]\n" + cfg + "\n[ServiceOfficeClients]\nClients = " + A + "#1111111111#01\n");
			// The configuration is read first, then numbering for UIS 1111111111, then both BIC
			// directories from Spr.
			beltatraCfg.Init();
			BeltatraSeq.Init("1111111111");
			SwiftBic.Instance.Init();
			ServiceOfficeSwiftBic.Instance.Init();
		}

		/// <summary>Puts the files (name, content, ...) into the input folder Exg/folder and runs the gates until it is empty.</summary>
		static void Run(string cfg, string folder, params string[] files)
		{
			Configure(cfg);
			// Storages are created from the folder that holds the storage assembly.
			BeltatraStg.Create(Path.GetDirectoryName(typeof(StorageFile).Assembly.Location));
			BeltatraStg.InitDocumentStg();
			BeltatraStg.InitErrorStg();
			string dir = Path.Combine(Directories.Root, "Exg", folder);
			Directory.CreateDirectory(dir);
			// The arguments come in name/content pairs; an odd count throws when the last content
			// is read.
			for (int i = 0; i < files.Length; i += 2)
				File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
			// Files are written before the gate starts.
			BeltatraGate.Init();
			// Waits at most 300 × 100 ms = 30 s. The gate removes each file it takes or refuses,
			// so an empty folder means every file has been handled. A timeout is not reported
			// here; it shows up as failing assertions.
			for (int i = 0; i < 300 && Directory.GetFiles(dir).Length > 0; i++)
				Thread.Sleep(100);
			// The gate is stopped before the assertions read the storages and the send folder.
			BeltatraGate.Done();
		}

		static StorageAttributes[] Records(IStorage storage)
		{
			// Find(null) lists every record id, and the attributes of each id are then read one by
			// one.
			return ((IStorageForGui)storage).Find(null).Select(id => { storage.SelectAttributes(id, out StorageAttributes a); return a; }).ToArray();
		}

		/// <summary>The document of a stored signed envelope, after its signature is checked.</summary>
		static T Doc<T>(StorageAttributes record)
		{
			// Data is always read from the input storage, so this is used only for input records.
			BeltatraStg.Storages.Input.SelectData(record.RecId, out byte[] data);
			var envelope = new SigEnvelope { Object = new MemoryStream() };
			// Load splits the signed envelope, writing the inner document into Object and the
			// signature code into KA.
			envelope.Load(new MemoryStream(data));
			byte[] ed = ((MemoryStream)envelope.Object).ToArray();
			new AuthorizationCodeController().checkKA(ed, envelope.KA);
			// The cast to T throws if the stored document is of another type.
			return (T)new EDSerializer().Deserialize(new StreamReader(new MemoryStream(ed)));
		}

		void AssertRefused(string reason)
		{
			// Single requires exactly one refused record in the error storage, and its reason must
			// also appear in the journal.
			Assert.Contains(reason, Records(BeltatraStg.Storages.Error).Single()[StorageAttribute.Reason]);
			Assert.Contains(reason, File.ReadAllText(_journal));
		}

		static void AssertRecord(StorageAttributes record, DocTypes type, DocState state, DocSource source, string no)
		{
			// Comparing one array gives a single assertion that shows all four fields when any of
			// them differs.
			Assert.Equal(new object[] { type, state, source, no }, new object[] { record.DocType, record.State, record.Source, record.EDNo });
		}

		static bool Sent(StorageAttributes record)
		{
			return File.Exists(Path.Combine(Directories.Exchange.Snd, record.FileName));
		}

		static string Mt(string from, string to, string text)
		{
			// Builds a minimal MT103 with blocks 1, 2 and 4. Each BIC becomes its first 8
			// characters, then A, then the branch, so "AAAABBCCXXX" gives "AAAABBCCAXXX". The text
			// goes into field :20:.
			return "{1:F01" + from.Substring(0, 8) + "A" + from.Substring(8) + "0001000001}{2:I103" + to.Substring(0, 8) + "A" + to.Substring(8) + "N}{4:\r\n:20:" + text + "\r\n-}";
		}

		static string Mx(string from, string to, string id, string pad = "")
		{
			// Builds a minimal MX with a head-application header. The pad goes after the header,
			// so it grows the size without changing any field.
			return "<Doc><AppHdr><Fr><BICFI>" + from + "</BICFI></Fr><To><BICFI>" + to + "</BICFI></To><BizMsgIdr>" + id + "</BizMsgIdr><MsgDefIdr>pacs.008.001.08</MsgDefIdr></AppHdr>" + pad + "</Doc>";
		}

		[Fact]
		public void AgentStoresTheReaddressedEnvelopeAndRefusesTheDuplicate()
		{
			// An ED501 with number 5, sent from UIS 1111111111 to 2222222222.
			string soap = "<Envelope xmlns='http://www.w3.org/2003/05/soap-envelope'><Header><MessageInfo><To>uic:2222222222</To><From>uic:1111111111</From></MessageInfo></Header>"
				+ "<Body><ED501 xmlns='urn:beltatra:ufebs:1.0'><EDNo>5</EDNo><EDDate>2024-01-15</EDDate><EDAuthor>1111111111</EDAuthor></ED501></Body></Envelope>";
			// The [Envelope] To setting readdresses the envelope. Both files are identical, so the
			// second must be refused as a duplicate.
			Run("Mode = Debug\n[Agent]\nInEnabled = True\nValidate = False\n[Envelope]\nTo = uic:3333333333", "agent/cli", "a.xml", soap, "b.xml", soap);
			var record = Records(BeltatraStg.Storages.Input).Single();
			AssertRecord(record, DocTypes.SoapEnvelope, DocState.StatusReceived, DocSource.AgentSoap, "5");
			// The envelope put into the send folder carries the overriding address instead of
			// uic:2222222222.
			Assert.Contains("<To>uic:3333333333</To>", File.ReadAllText(Path.Combine(Directories.Exchange.Snd, record.FileName)));
			AssertRefused("Duplicate document");
		}

		[Fact]
		public void AgentWithValidationTakesAValidEnvelopeAndRefusesABadDocumentInIt()
		{
			// The schemas and their map as the install tree ships them.
			foreach (string dir in new[] { Directories.Common.Cfg, Directories.Common.Xsd, Directories.Common.Tmp })
				Directory.CreateDirectory(dir);
			// The validator needs the hash map and the schemas in place before InitUfebsValidator
			// reads them.
			File.Copy(Path.Combine(Install, "Cfg", "hashmap.cfg"), Path.Combine(Directories.Common.Cfg, "hashmap.cfg"));
			foreach (string xsd in Directory.GetFiles(Path.Combine(Install, "Xsd"), "*.xsd"))
				File.Copy(xsd, Path.Combine(Directories.Common.Xsd, Path.GetFileName(xsd)));
			XmlValidators.InitUfebsValidator();
			// Placeholder {0} takes EDNo and {1} takes extra content inside ED501. Adding <Extra/>
			// makes b.xml fail the schema.
			string soap = "<?xml version='1.0'?><Envelope xmlns='http://www.w3.org/2003/05/soap-envelope'><Header><MessageInfo><To>uic:2222222222</To><From>uic:1111111111</From></MessageInfo></Header>"
				+ "<Body><ED501 xmlns='urn:beltatra:ufebs:1.0'><EDNo>{0}</EDNo><EDDate>2024-01-15</EDDate><EDAuthor>1111111111</EDAuthor>{1}</ED501></Body></Envelope>";
			Run("Mode = Integration\n[Agent]\nInEnabled = True\nValidate = True", "agent/cli", "a.xml", string.Format(soap, 5, ""), "b.xml", string.Format(soap, 6, "<Extra/>"));
			// With validation on, the stored envelope is SyntaxChecked, while the unvalidated
			// Debug run leaves it StatusReceived.
			AssertRecord(Records(BeltatraStg.Storages.Input).Single(), DocTypes.SoapEnvelope, DocState.SyntaxChecked, DocSource.AgentSoap, "5");
			AssertRefused("The document does not match its XML schema");
		}

		[Fact]
		public void OwnFormatFileBecomesASignedEd501AndAWrongNameIsRefused()
		{
			// A valid own-format name is date#author#receiver#number.txt. "payment.txt" does not
			// fit that pattern and is refused.
			Run("Mode = IntegrationAutomaticHandling\n[Own]\nInEnabled = True", "own/cli", "20240115#1111111111#2222222222#17.txt", "payment", "payment.txt", "x");
			var record = Records(BeltatraStg.Storages.Input).Single();
			AssertRecord(record, DocTypes.ED501, DocState.Registered, DocSource.Gate, "17");
			var ed501 = Doc<ED501>(record);
			// The date 20240115 becomes 2024-01-15, and the file content is carried base64-encoded
			// in ProprietoryDocument.
			Assert.Equal(new[] { "1111111111", "2024-01-15", "2222222222", "payment" },
				new[] { ed501.EDAuthor, ed501.EDDate, ed501.ActualReceiver, Encoding.ASCII.GetString(Convert.FromBase64String(ed501.ProprietoryDocument)) });
			Assert.True(Sent(record));
			AssertRefused("Wrong own-format file name 'payment.txt'");
		}

		[Fact]
		public void ServiceOfficeOwnFormatKeepsTheWorkplaceAndRefusesAFileOverTheSize()
		{
			// The 12-digit author is UIS 1111111111 followed by workplace 01. "small" is 5 bytes,
			// within Size = 60, while 100 bytes of x exceed it.
			Run(SO + "[Own]\nSize = 60\n[ServiceOffice]\nOwnEnabled = True", "own/clisb",
				"20240115#111111111101#2222222222#17.txt", "small", "20240115#111111111101#2222222222#18.txt", new string('x', 100));
			var record = Records(BeltatraStg.Storages.Input).Single();
			AssertRecord(record, DocTypes.ED501, DocState.Registered, DocSource.Gate, "17");
			// The stored name is made from UIS, date and number as UIS_date_number.501.
			Assert.Equal(new[] { "1111111111_2024-01-15_17.501", "01" }, new[] { record.FileName, record.WorkplaceNumber });
			AssertRefused("is over the limit 60");
		}

		[Fact]
		public void SwiftMtFilesAreBatchedPerBicPairAndFlushedWhenTheLastFileIsRefused()
		{
			// a and b share the pair A→B and c goes B→A, which gives two ED503 records. d comes
			// from Z, which is absent from the directory, so it is refused.
			Run("[Swift]\nInEnabled = True\nRefreshInterval = 1", "swift/cli",
				"a.mt", Mt(A, B, "2"), "b.mt", Mt(A, B, "3"), "c.mt", Mt(B, A, "4"), "d.mt", Mt(Z, B, "1"));
			var records = Records(BeltatraStg.Storages.Input);
			Assert.All(records, r => Assert.Equal(new object[] { DocTypes.ED503, DocState.SyntaxChecked }, new object[] { r.DocType, r.State }));
			// Ordering by container count puts the single-message batch first.
			var batches = records.Select(Doc<ED503>).OrderBy(e => e.SWIFTContainer.Count).ToArray();
			Assert.Equal(new[] { "1", "2" }, batches.Select(e => e.SWIFTContainerQuantity));
			// The B→A batch holds one message and the A→B batch holds two.
			Assert.Equal(new[] { B + A, A + B }, batches.Select(e => e.SenderSWIFTBIC + e.ReceiverSWIFTBIC));
			AssertRefused("The sender BIC " + Z);
		}

		[Fact]
		public void ServiceOfficeSwiftMtReceiversComeFromTheShippedDirectoryAndAnEd574()
		{
			// The shipped swiftso.nsi knows ALFABYB2XXX; EPSIBYB2XXX comes in with an ED574 taken in the service-office mode.
			File.Copy(Path.Combine(Install, "Spr", "swiftso.nsi"), Path.Combine(Directories.Common.Spr, "swiftso.nsi"), true);
			// Configured once before Run, so the ED574 is received in the service-office mode and
			// adds EPSIBYB2XXX with UIS 1000000005.
			Configure(SO);
			var ed574 = new ED574 { DictionMode = "2", EDAuthor = "4525000000", EDDate = "2024-03-04", EDNo = "7" };
			ed574.CosCustomerInfo.Add(new CosCustomerInfo { UIS = "1000000005", SWIFTBIC = "EPSIBYB2XXX", Name = "New", Enabled503 = true });
			OpenDayUtils.ReceiveEd574(ed574);
			const string alfa = "ALFABYB2XXX", epsi = "EPSIBYB2XXX";
			// Names are date#sender#receiver#number.ED503. The third file addresses Z, which is in
			// no directory.
			Run(SO + "[ServiceOffice]\nSwiftMtEnabled = True", "swift/clisb", "20240115#" + A + "#" + alfa + "#7.ED503", Mt(A, alfa, "1"),
				"20240115#" + A + "#" + epsi + "#8.ED503", Mt(A, epsi, "2"), "20240115#" + A + "#" + Z + "#9.ED503", Mt(A, Z, "3"));
			// Ordering by the EDNo string works here because both numbers are single digits.
			var records = Records(BeltatraStg.Storages.Input).OrderBy(r => r.EDNo).ToArray();
			AssertRecord(records[0], DocTypes.ED503, DocState.SendInToSax, DocSource.Gate, "7");
			// ALFA's receiver UIS comes from the shipped directory, and EPSI's comes from the
			// ED574.
			Assert.Equal(new[] { "7:1000000001", "8:1000000005" }, records.Select(r => r.EDNo + ":" + Doc<ED503>(r).ActualReceiver));
			// Author and workplace come from the client line for A in Configure.
			Assert.Equal(new[] { "1111111111", "01" }, new[] { records[0].EDAuthor, records[0].WorkplaceNumber });
			Assert.True(Sent(records[0]));
			AssertRefused("The receiver BIC " + Z);
		}

		[Fact]
		public void SwiftMxFilesAreBatchedPerBicPairAndAnUnknownBicIsRefused()
		{
			// a addresses Z and is refused. b and c go A→B and are batched together, and d goes
			// B→A alone.
			Run("[SwiftMx]\nInEnabled = True\nRefreshInterval = 1", "swiftmx/cli",
				"a.xml", Mx(A, Z, "1"), "b.xml", Mx(A, B, "2"), "c.xml", Mx(A, B, "3"), "d.xml", Mx(B, A, "4"));
			var records = Records(BeltatraStg.Storages.Input);
			Assert.All(records, r => Assert.Equal(new object[] { DocTypes.ED514, DocState.Created, DocSource.Swift }, new object[] { r.DocType, r.State, r.Source }));
			var batches = records.Select(Doc<ED514>).OrderBy(e => e.SwiftMxContainer.Count).ToArray();
			Assert.Equal(new[] { "1", "2" }, batches.Select(e => e.SWIFTContainerQuantity));
			Assert.Equal(new[] { B + A, A + B }, batches.Select(e => e.SenderSWIFTBIC + e.ReceiverSWIFTBIC));
			AssertRefused("The receiver BIC " + Z);
		}

		[Fact]
		public void ServiceOfficeSwiftMxFileBecomesAnEd514AndTheDuplicateIsRefused()
		{
			Run(SO + "[ServiceOffice]\nSwiftMx514Enabled = True", "swiftmx/clisb",
				"20240115#" + A + "#" + B + "#7.ED514", Mx(A, B, "1"), "20240115#" + A.ToLower() + "#" + B + "#7.ED514", Mx(A, B, "1"));
			var record = Records(BeltatraStg.Storages.Input).Single();
			AssertRecord(record, DocTypes.ED514, DocState.DS_END, DocSource.Swift, "7");
			Assert.Equal("01", record.WorkplaceNumber);
			Assert.True(Sent(record));
			AssertRefused("Duplicate document");
		}

		[Fact]
		public void IsoFileBecomesAnEd506AndAFileOverTheSizeIsRefused()
		{
			// ISO names are date#message definition#sender#receiver#number.xml.
			const string name = "20240115#pacs.008.001.08#" + A + "#" + B + "#";
			// Without a pad, Mx gives about 160 characters, under the 300 limit. The 300 spaces
			// alone push the second file over it.
			Run(SO + "[ServiceOffice]\nSwiftMx506Enabled = True\n[Ufebs]\nEd506MaxSize = 300", "iso/cli",
				name + "5.xml", Mx(A, B, "M1"), name + "6.xml", Mx(A, B, "M2", new string(' ', 300)));
			var record = Records(BeltatraStg.Storages.Input).Single();
			AssertRecord(record, DocTypes.ED506, DocState.DS_END, DocSource.dsFile, "5");
			var ed506 = Doc<ED506>(record);
			// TerminalSessionNum takes the BizMsgIdr of the message, and the receiver UIS is found
			// from B through the directory.
			Assert.Equal(new[] { "1111111111", "2024-01-15", "2222222222", "M1" }, new[] { ed506.EDAuthor, ed506.EDDate, ed506.ActualReceiver, ed506.ISOContainer.Single().TerminalSessionNum });
			AssertRefused("is over the limit 300");
		}
	}
}
