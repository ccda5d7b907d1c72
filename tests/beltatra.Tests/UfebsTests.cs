/*
 * Tests the UFEBS document serializer, the stream inspection helpers, the signature envelopes and
 * the SWIFT MT and MX parsers. RoundTrip writes a document to memory and reads it back, and it
 * hands out the written stream so a test can also inspect the raw bytes. The tests check field
 * values after a round trip, and type, author and encoding detection from streams, readers and
 * byte-order marks. They also check the lengths that nested envelopes report, and the parsing,
 * validation and renumbering of SWIFT headers.
 */
using System.IO;
using System.Text;
using cos.Ufebs;
using cos.Ufebs.Serialization;
using cos.Ufebs.SWIFT;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Ufebs.Envelope;
using Xunit;

namespace beltatra.Tests
{
	public class UfebsTests
	{
		/// <summary>
		/// Deserialize takes a text reader, so the written bytes are first decoded as UTF-8; the
		/// cast assumes the deserializer returns the same concrete type that was written.
		/// </summary>
		private static T RoundTrip<T>(T ed, out MemoryStream ms)
		{
			ms = new MemoryStream();
			new EDSerializer().Serialize(ms, ed);
			return (T)new EDSerializer().Deserialize(new StringReader(Encoding.UTF8.GetString(ms.ToArray())));
		}

		[Fact]
		public void PlainDocumentRoundTripsAndIsDetected()
		{
			var ed = new ED542 { EDNo = "15", EDDate = "2024-01-15", EDAuthor = "4525000000", RepeatReceptInqCode = "1",
				EDRefID = new EDRefID { EDNo = "7", EDDate = "2024-01-14", EDAuthor = "4525000001" } };
			ED542 back = RoundTrip(ed, out MemoryStream ms);
			Assert.Equal(new[] { "15", "2024-01-15", "1", "7", "4525000001" },
				new[] { back.EDNo, back.EDDate, back.RepeatReceptInqCode, back.EDRefID.EDNo, back.EDRefID.EDAuthor });
			// ARMNo was never set, so it has to come back null and not as an empty value.
			Assert.Null(back.ARMNo);
			// Rewinds the stream so that type detection reads the document from its first byte.
			ms.Position = 0;
			Assert.Equal(DocTypes.ED542, BaseDocInquirer.GetStreamType(ms));
			// GetStreamType has to restore the position, because GetStreamInfo on the next line
			// reads the same stream from the start.
			Assert.Equal(0, ms.Position);
			Assert.Equal("4525000000", DocInquirer.GetStreamInfo(ms).strAuthor);
			// int.Parse("0503") gives 503, and the enum value 503 maps back to the name "ED503",
			// so the enum numbers follow the ED numbers.
			Assert.Equal("ED503", BaseDocType.GetDocumentName((DocTypes)int.Parse("0503")));
		}

		[Fact]
		public void ContainersAndNestedListsRoundTrip()
		{
			var ed503 = new ED503 { EDNo = "1", SenderSWIFTBIC = "BANKBEBBXXX" };
			ed503.SWIFTContainer.Add(new SwiftContainer("1234567890", "MT103", "{1:F01}"));
			ed503.SWIFTContainer.Add(new SwiftContainer("1234567891", "MT202", "{1:F02}"));
			ED503 b503 = RoundTrip(ed503, out _);
			Assert.Equal(2, b503.SWIFTContainer.Count);
			Assert.Equal("MT202", b503.SWIFTContainer[1].FormatType);
			Assert.Equal(DocTypes.ED503, b503.edType);

			var info = new ChangeCosDirDataInfo { DictionUpdateMode = "2" };
			var sender = new SenderSwiftBic { UIS = "4525000002" };
			sender.SWIFTTypeList.Add(new SwiftTypeList { SWIFTTypeNo = "103" });
			var our = new OurSwiftBic { SWIFTBIC = "BANKDEFFXXX" };
			our.SenderSWIFTBIC.Add(sender);
			info.OURSWIFTBIC.Add(our);
			var ed512 = new ED512();
			ed512.ChangeCOSDirDataInfo.Add(info);
			ED512 b512 = RoundTrip(ed512, out _);
			Assert.Equal("2", b512.ChangeCOSDirDataInfo[0].DictionUpdateMode);
			Assert.Equal("103", b512.ChangeCOSDirDataInfo[0].OURSWIFTBIC[0].SenderSWIFTBIC[0].SWIFTTypeList[0].SWIFTTypeNo);
		}

		[Fact]
		public void TypeAndEncodingAreDetected()
		{
			// The bytes declare windows-1251, so code page 1251 comes from the XML declaration;
			// the same stream is then passed on to type detection.
			var cp1251 = new MemoryStream(Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"windows-1251\"?><ED819 xmlns=\"urn:beltatra:ufebs:1.0\"/>"));
			Assert.Equal(1251, BaseDocInquirer.GetStreamEncoding(cp1251).CodePage);
			Assert.Equal(DocTypes.ED819, BaseDocInquirer.GetStreamType(cp1251));
			// The stream holds only the UTF-16 little-endian byte-order mark, with no XML at all.
			var utf16 = new MemoryStream(Encoding.Unicode.GetPreamble());
			Assert.Equal(Encoding.Unicode, BaseDocInquirer.GetStreamEncoding(utf16));
			Assert.Equal(DocTypes.SoapEnvelope, BaseDocInquirer.GetType(new StringReader("<e:Envelope xmlns:e=\"http://www.w3.org/2003/05/soap-envelope\"/>")));
			// An ED root without the UFEBS namespace, and input that is not XML, both give Unknown
			// instead of an exception.
			Assert.Equal(DocTypes.Unknown, BaseDocInquirer.GetType(new StringReader("<ED819/>")));
			Assert.Equal(DocTypes.Unknown, BaseDocInquirer.GetType(new StringReader("not xml")));
		}

		[Fact]
		public void EnvelopeKeepsObjectAndKa()
		{
			var env = new SigEnvelope { Object = new MemoryStream(new byte[] { 1, 2, 3 }), KA = new byte[] { 9, 8 } };
			MemoryStream ms = Utils.MakeSigEnvelopeStream(env);
			ms.Position = 0;
			Assert.Equal(DocTypes.ED2001, BaseDocInquirer.GetStreamType(ms));
			// Load writes the payload into the Object stream it is given, so Object has to be set
			// before the call.
			var back = new SigEnvelope { Object = new MemoryStream() };
			back.Load(ms);
			Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)back.Object).ToArray());
			Assert.Equal(new byte[] { 9, 8 }, back.KA);

			var doc = new MemoryStream();
			new EDSerializer().Serialize(doc, new ED599 { EDNo = "5" });
			// Two layers: the inner envelope holds ED599 with a 4-byte KA, the outer one wraps it
			// with a 6-byte KA, and UnlDoc reports these as KALength 4 and ZKLength 6.
			var ka = new SigEnvelope { Object = new MemoryStream(doc.ToArray()), KA = new byte[4] };
			var zk = new SigEnvelope { Object = Utils.MakeSigEnvelopeStream(ka), KA = new byte[6] };
			var unl = new UnlDoc("x", Utils.MakeSigEnvelopeStream(zk).ToArray());
			Assert.Equal(new object[] { "ED599", "5", 4, 6 }, new object[] { unl.DocInfo.strName, unl.DocInfo.strNumber, unl.DocInfo.KALength, unl.DocInfo.ZKLength });
		}

		private static SwiftDocument Swift(string text)
		{
			var sd = new SwiftDocument();
			Assert.True(sd.Load(new MemoryStream(Encoding.ASCII.GetBytes(text))));
			return sd;
		}

		[Fact]
		public void SwiftHeadersParseAndRenumber()
		{
			// \x01 and \x03 frame the blocks. From the address BANKBEBBAXXX, LTCode8 is its first
			// 8 characters and LTCode11 drops the ninth, giving BANKBEBBXXX.
			SwiftDocument sd = Swift("\x01{1:F01BANKBEBBAXXX1234567890}{2:I103BANKDEFFXXXXN}{4:\r\n:20:REF\r\n-}\x03");
			Assert.True(sd.H1.IsCorrect && sd.H2.IsCorrect);
			Assert.Equal(new[] { "BANKBEBB", "BANKBEBBXXX", "1234567890", "BANKDEFFXXX", "I", "103" },
				new[] { sd.H1.LTCode8, sd.H1.LTCode11, sd.H1.TerminalSessionNum, sd.H2.LTCode11, sd.H2.IOID, sd.H2.MsgType });
			Assert.StartsWith("{1:F01BANKBEBBAXXX1234000042}{2:", sd.GetRenumberedSwift(42));
			Assert.Equal("1234000042", sd.H1.TerminalSessionNum);
			Assert.Equal("O", Swift("{1:F01BANKBEBBAXXX1234567890}{2:O1031200970103BANKDEFFAXXX22221234569701031201N}").H2.IOID);
		}

		[Fact]
		public void BrokenSwiftHeaderIsReported()
		{
			// Block 1 is too short to parse, yet Load still succeeds: H1 is flagged incorrect with
			// null fields, and the missing block 2 leaves H2 null.
			SwiftDocument sd = Swift("{1:F01BANKBEBB1234}{4:\r\n-}");
			Assert.False(sd.H1.IsCorrect);
			Assert.Null(sd.H1.LTCode11);
			Assert.Null(sd.H2);
			var empty = new SwiftDocument();
			Assert.False(empty.Load(new MemoryStream()));
			Assert.NotNull(empty.ErrorMsg);
		}

		[Fact]
		public void SwiftMxHeaderIsRead()
		{
			// The sender and receiver come from the Fr and To BICFI elements of an AppHdr in the
			// head.001.001.02 namespace.
			const string mx = "<Envelope><AppHdr xmlns=\"urn:iso:std:iso:20022:tech:xsd:head.001.001.02\"><Fr><FIId><FinInstnId><BICFI>BANKBEBBXXX</BICFI></FinInstnId></FIId></Fr>"
				+ "<To><FIId><FinInstnId><BICFI>BANKDEFFXXX</BICFI></FinInstnId></FIId></To><BizMsgIdr>M1</BizMsgIdr><MsgDefIdr>pacs.008.001.08</MsgDefIdr></AppHdr></Envelope>";
			var doc = new SwiftMxDocument();
			Assert.True(doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(mx))));
			Assert.Equal(new[] { "BANKBEBBXXX", "BANKDEFFXXX", "M1", "pacs.008.001.08" },
				new[] { doc.SwiftMxHeader.BicFiSender, doc.SwiftMxHeader.BicFiReceiver, doc.SwiftMxHeader.BizMsgIdr, doc.SwiftMxHeader.MsgDefIdr });
			// An envelope without an AppHdr makes Load fail.
			Assert.False(new SwiftMxDocument().Load(new MemoryStream(Encoding.UTF8.GetBytes("<Envelope/>"))));
		}
	}
}
