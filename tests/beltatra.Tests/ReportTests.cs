/*
 * Checks the text reports that GenerateReports.TransformString writes for serialised documents,
 * SOAP envelopes and signed containers, and the queues that hand files in a folder to a callback.
 * Report writes report.xml into a new temporary folder and reads it back in code page 1251, so
 * each assertion matches whole lines. The queue tests write two files 50 ms apart so that write
 * time and name order disagree. They then poll for up to ten seconds until the callback thread has
 * seen both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Ufebs;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class ReportTests
	{
		/// <summary>
		/// Returns a new, uniquely named folder under the temporary path, so no two reports or
		/// queues share files.
		/// </summary>
		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "btrep" + Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Serialises through a memory stream and decodes the bytes as UTF-8, giving the XML text
		/// that Report expects.
		/// </summary>
		static string Xml(ED ed)
		{
			var ms = new MemoryStream();
			new EDSerializer().Serialize(ms, ed);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static string[] Report(string xml)
		{
			string file = Path.Combine(NewDir(), "report.xml");
			GenerateReports.TransformString(xml, file, false);
			return File.ReadAllLines(file, Encoding.GetEncoding(1251));
		}

		[Fact]
		public void PlainDocumentReportShowsFieldsAndInitialMessage()
		{
			// The EDRefID is printed under INITIAL MESSAGE. Dates show as dd.MM.yyyy, and the
			// control time adds HH:mm:ss.
			string[] lines = Report(Xml(new ED201 { EDNo = "12", EDDate = "2024-01-15", EDAuthor = "4525000000", CtrlCode = "0001",
				CtrlTime = "2024-01-15T10:20:30", Annotation = "Accepted", EDRefID = new EDRefID { EDNo = "7", EDDate = "2024-01-14", EDAuthor = "4525000001" } }));
			Assert.Contains("<reportId>ED201</reportId>", lines);
			Assert.Contains("Message No 12 of 15.01.2024", lines);
			Assert.Contains("Control time: 15.01.2024 10:20:30", lines);
			Assert.Contains("INITIAL MESSAGE", lines);
			// The long author label wraps over two lines. Its first line may carry trailing
			// spaces, so lines are trimmed before comparing, while the value follows the second
			// line padded to column 43.
			Assert.Contains("  Author UIS (unique identifier of the", lines.Select(l => l.TrimEnd()));
			Assert.Contains("  exchange participant):".PadRight(43) + "4525000001", lines);
			Assert.Equal("</report>", lines.Last());
		}

		[Fact]
		public void FreeTextWithBracesIsPrintedAsItIs()
		{
			string[] lines = Report(Xml(new ED819 { EDNo = "4", EDDate = "2024-03-05", EDAuthor = "4525000000", FreeText = "Limits {rule 2}" }));
			// Braces in free text come out literally, right after the label padded to 42
			// characters.
			Assert.Contains("Text".PadRight(42) + "Limits {rule 2}", lines);
		}

		[Fact]
		public void ContainerReportGivesSummaryAndOneFragmentPerPayload()
		{
			var ed = new ED513 { EDNo = "3", EDDate = "2024-01-15", EDAuthor = "4525000000", ActualReceiver = "4525000001", ISOContainerQuantity = "1" };
			// A container with one ISO payload yields a summary table row, plus a fragment named
			// after the format with amount 1 that holds the decoded payload.
			ed.ISOContainer.Add(new ED513IsoContainer("1234567890", "pacs.008", Convert.ToBase64String(Encoding.UTF8.GetBytes("<Document>iso</Document>"))));
			string[] lines = Report(Xml(ed));
			Assert.Contains("TRANSFER OF ISO 20022 MESSAGES OVER THE", lines);
			Assert.Contains("CROSS-BORDER CREDIT TRANSFER SERVICE", lines);
			Assert.Contains("|        pacs.008 |                          1234567890 |", lines);
			Assert.Contains("<fragment id=\"pacs.008\" amount=\"1\">", lines);
			Assert.Contains("<Document>iso</Document>", lines);
		}

		[Fact]
		public void SoapEnvelopeReportListsHeaderFields()
		{
			string[] lines = Report("<env:Envelope xmlns:env=\"http://www.w3.org/2003/05/soap-envelope\"><env:Header><MessageInfo>" +
				"<To>uic:4525000001</To><MessageID>M-1</MessageID><CreateTime>2024-01-15T10:20:30Z</CreateTime><AckRequest>true</AckRequest>" +
				"</MessageInfo></env:Header><env:Body/></env:Envelope>");
			// The report type is taken from the envelope itself. The Z creation time prints as
			// dd.MM.yyyy HH:mm:ss, and AckRequest true prints as "Yes".
			Assert.Contains("<reportId>SoapEnvelope</reportId>", lines);
			Assert.Contains("Receiver address".PadRight(56) + "uic:4525000001", lines);
			Assert.Contains("Message ID".PadRight(56) + "M-1", lines);
			Assert.Contains("Creation time".PadRight(56) + "15.01.2024 10:20:30", lines);
			Assert.Contains("Acknowledgement requested".PadRight(56) + "Yes", lines);
		}

		[Fact]
		public void SignedContainerReportShowsEnclosedDocumentAndLeavesNoTempFiles()
		{
			// A fresh Root gives an empty Tmp folder, so the final check shows that unpacking the
			// signed envelope leaves nothing behind.
			Directories.Root = NewDir();
			var ed = new ED574 { EDNo = "5", EDDate = "2024-01-15", EDAuthor = "4525000000", DictionMode = "1" };
			ed.CosCustomerInfo.Add(new CosCustomerInfo { UIS = "4525000002", SWIFTBIC = "BANKBEBBXXX", Name = "Bank One", Enabled501 = true });
			string signed = "<SigEnvelope xmlns=\"urn:beltatra:ufebs:1.0\"><KA>AQID</KA><Object>" +
				Convert.ToBase64String(Encoding.UTF8.GetBytes(Xml(ed))) + "</Object></SigEnvelope>";
			string[] lines = Report(signed);
			// The enclosed ED574 is reported under the id ED2001. DictionMode "1" prints as full
			// replacement, and Enabled501 fills the first Yes/No column.
			Assert.Contains("<reportId>ED2001</reportId>", lines);
			Assert.Contains("SERVICE CUSTOMERS DIRECTORY", lines);
			Assert.Contains("Update mode: full replacement", lines);
			Assert.Contains("| 4525000002 | BANKBEBBXXX | Yes   | No    | Bank One", lines);
			Assert.Empty(Directory.GetFiles(Directories.Common.Tmp));
		}

		static void WaitFor(Func<bool> done)
		{
			// Polls at most 200 times at 50 ms each, which gives up after about ten seconds
			// without failing by itself.
			for (int i = 0; i < 200 && !done(); i++)
				Thread.Sleep(50);
		}

		static string[] TwoFiles(string dir)
		{
			// The older file is named b.xml and the newer a.xml, so an order by name would give
			// the opposite of an order by age. The 50 ms pause keeps their write times apart.
			string older = Path.Combine(dir, "b.xml"), newer = Path.Combine(dir, "a.xml");
			File.WriteAllText(older, "1");
			Thread.Sleep(50);
			File.WriteAllText(newer, "2");
			return new[] { older, newer };
		}

		[Fact]
		public void FileQueueHandsOverOldestFirstAndDeletesOnRemove()
		{
			// Start returns E_WRONG_DIR for a folder that does not exist, instead of throwing.
			Assert.Equal(AFileRegistrator.E_WRONG_DIR, new TFileQueue(fi => { }).Start("/nonexistent/btq"));
			string dir = NewDir();
			string[] files = TwoFiles(dir);
			var seen = new List<string>();
			// The callback runs on the queue's own thread, so the list is locked. Setting both
			// Dequeue and Remove makes the queue delete each file once it has been handed over.
			var queue = new TFileQueue(fi => { lock (seen) seen.Add(fi.FullName); fi.Dequeue = true; fi.Remove = true; });
			Assert.Equal(AFileRegistrator.E_SUCCESS, queue.Start(dir));
			WaitFor(() => Directory.GetFiles(dir).Length == 0);
			queue.Done();
			// Files come out oldest first, b.xml before a.xml, even though a.xml sorts first by
			// name.
			Assert.Equal(files, seen);
			Assert.Empty(Directory.GetFiles(dir));
		}

		[Fact]
		public void StartReportsAFailedFirstScan()
		{
			string dir = NewDir();
			File.WriteAllText(Path.Combine(dir, "a.xml"), "1");
			// The callback throws on the first scan. Start reports E_EXTERNAL and prefixes the
			// exception text with "External error: ".
			var registrator = new FileRegistrator(name => throw new IOException("no room"));
			Assert.Equal(AFileRegistrator.E_EXTERNAL, registrator.Start(dir));
			Assert.Equal("External error: no room", registrator.ErrorText);
		}

		[Fact]
		public void IntervalQueueMarksTheLastFileOfAPass()
		{
			string dir = NewDir();
			string[] files = TwoFiles(dir);
			var seen = new List<Tuple<string, bool>>();
			// Each pass hands over ListedFileInfo items. Only the last file of the pass, the newer
			// one, has IsLastFile set. Dequeue without Remove leaves both files on disk.
			var queue = new IntervalCheckingFileQueue("test", fi =>
			{
				var lfi = (ListedFileInfo)fi;
				lock (seen) seen.Add(Tuple.Create(lfi.FullName, lfi.IsLastFile));
				fi.Dequeue = true;
			});
			Assert.Equal(AFileRegistrator.E_SUCCESS, queue.Start(dir));
			WaitFor(() => seen.Count >= 2);
			queue.Done();
			Assert.Equal(new[] { Tuple.Create(files[0], false), Tuple.Create(files[1], true) }, seen);
			Assert.Equal(2, Directory.GetFiles(dir).Length);
		}
	}
}
