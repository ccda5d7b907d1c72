/*
 * Tests the XML schema validators loaded from the repository's install tree: two UFEBS schemas,
 * the ISO schemas and one TSLC schema. ValidateEsid checks a document object and throws
 * XmlSchemaException on the first violation. BeltatraVal checks a raw stream and reports through
 * ObvezaApplicationException. ISO and TSLC payloads are carried as base64 inside ED containers,
 * and changing one element in the payload is enough to make validation fail.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Schema;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using cos.Ufebs;
using obveza.Tools;
using Xunit;

namespace beltatra.Tests
{
	[Collection("Directories.Root")]
	public class ValidationTests
	{
		const string Iso = "<?xml version=\"1.0\"?><Message xmlns=\"urn:beltatra:iso20022:test\"><AppHdr><BizMsgIdr> ISO-7 </BizMsgIdr>"
			+ "<MsgDefIdr>test.001.001.01</MsgDefIdr></AppHdr><Document><MsgId>M1</MsgId><Amount>{0}</Amount></Document></Message>";

		// The validators as the start loads them, from the repository's install tree.
		static void Init()
		{
			// Climbs four directories from the test output folder, so this depends on the build
			// layout.
			Directories.Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../install"));
			XmlValidators.InitUfebsValidator();
			XmlValidators.InitIsoValidator();
			XmlValidators.InitTslcValidator();
		}

		/// <summary>
		/// Containers carry embedded documents as base64 of their UTF-8 bytes.
		/// </summary>
		static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

		[Fact]
		public void UfebsDocumentPassesMissingOrUnknownElementFails()
		{
			Init();
			Assert.Equal(2, XmlValidators.UfebsValidator.SchemaCount);
			var ed = new ED540 { EDNo = "12", EDDate = "2024-05-02", EDAuthor = "0123456789", ExchangeTypeCode = "1" };
			XmlValidators.UfebsValidator.ValidateEsid(ed);
			// Removing the required author makes the same document fail.
			ed.EDAuthor = null;
			Assert.ThrowsAny<XmlSchemaException>(() => XmlValidators.UfebsValidator.ValidateEsid(ed));

			// ValidateStream writes the problems to its log file (severity#line#pos#?#message) and throws once.
			string log = Path.GetTempFileName();
			// GetTempFileName creates the file, so deleting it means the log holds only what
			// ValidateStream writes.
			File.Delete(log);
			var doc = new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<ED599 xmlns=\"urn:beltatra:ufebs:1.0\">"
				+ "<EDNo>1</EDNo><EDDate>2024-05-02</EDDate><EDAuthor>0123456789</EDAuthor><Extra/></ED599>"));
			Assert.Throws<ObvezaApplicationException>(() => BeltatraVal.ValidateStream(doc, log, false));
			Assert.StartsWith("1#2#", File.ReadAllText(log));
		}

		[Fact]
		public void StrictCheckRefusesAnElementOfANamespaceWithoutSchema()
		{
			// The header entries of the envelope are not checked by its schema; the strict check still sees their namespace.
			Init();
			var doc = new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><Envelope xmlns=\"http://www.w3.org/2003/05/soap-envelope\">"
				+ "<Header><Note xmlns=\"urn:no-schema\">x</Note></Header><Body/></Envelope>"));
			var e = Assert.Throws<ObvezaApplicationException>(() => BeltatraVal.validateStream(doc, true));
			Assert.Contains("urn:no-schema", e.Message);
		}

		[Fact]
		public void IsoAndTslcPayloadsAreCheckedAgainstTheirSchemas()
		{
			Init();
			// The parser takes the session number from BizMsgIdr, the format type from MsgDefIdr,
			// and the base64 document as docISO.
			var iso = IsoDocument.Parse(new Ed513IsoAttributesParser(), new MemoryStream(Encoding.UTF8.GetBytes(string.Format(Iso, "10.50"))));
			Assert.Equal("ISO-7", iso.terminalSessionNum);
			Assert.Equal("test.001.001.01", iso.formatType);
			var ed513 = new ED513 { EDNo = "1", EDDate = "2024-05-02", EDAuthor = "0123456789" };
			ed513.ISOContainer.Add(new ED513IsoContainer(iso.terminalSessionNum, iso.formatType, iso.docISO));
			XmlValidators.IsoValidator.ValidateEsid(ed513);
			// "ten" is not a valid amount, so adding this container makes the whole ED513 fail.
			ed513.ISOContainer.Add(new ED513IsoContainer("2", "x", Base64(string.Format(Iso, "ten"))));
			Assert.ThrowsAny<XmlSchemaException>(() => XmlValidators.IsoValidator.ValidateEsid(ed513));

			Assert.Equal(1, XmlValidators.TslcValidator.SchemaCount);
			var ed504 = new ED504 { EDNo = "2", EDDate = "2024-05-02", EDAuthor = "0123456789" };
			ed504.TSLCContainer.Add(new TslcContainer { TSLCDocument = Base64("<TslcMessage xmlns=\"urn:beltatra:tslc:test\"><MsgId>T1</MsgId><Text>a</Text></TslcMessage>") });
			XmlValidators.TslcValidator.ValidateEsid(ed504);
			// Dropping the Text element is enough to break the TSLC schema.
			ed504.TSLCContainer[0].TSLCDocument = Base64("<TslcMessage xmlns=\"urn:beltatra:tslc:test\"><MsgId>T1</MsgId></TslcMessage>");
			Assert.ThrowsAny<XmlSchemaException>(() => XmlValidators.TslcValidator.ValidateEsid(ed504));
		}
	}
}
