/*
 * The tests fill operator forms without showing them. Controls and private methods such as
 * CheckInput and GetFields are reached by name through the Text, Get, Call and FillContainer
 * helpers imported from OperTests, and the assertions then read the form's Document. The
 * constructor builds an OperTests instance for the configuration and numbering it sets up, and the
 * class shares the Directories.Root collection with GateTests. Each form is created with a null
 * argument and disposed by using.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using beltatra.Oper;
using cos.Ufebs;
using Xunit;
using static beltatra.Tests.OperTests;

namespace beltatra.Tests
{
	/// <summary>The forms of ED504, ED506, ED509, ED514, ED573 and ED599, filled headless.</summary>
	[Collection("Directories.Root")]
	public class OperFormsTests
	{
		/// <summary>The configuration and numbering OperTests set up.</summary>
		public OperFormsTests() => new OperTests();

		[Fact]
		public void Ed504FormRefusesAnEmptyListAndPutsTheTslcMessagesIntoTheContainer()
		{
			using (var form = new ED504Form(null))
			{
				Text(form, "UIS", "1111111111");
				Text(form, "ActualReceiver", "2222222222");
				// With UIS and receiver filled but no message in the list, CheckInput fails.
				Assert.False((bool)Call(form, "CheckInput"));
				((ListView)Get(form, "listDocs")).Items.Add(new ListViewItem(new[] { "0001000001", "tslc.001" }) { Tag = "PGEvPg==" });
				Assert.True((bool)Call(form, "CheckInput"));
				// GetFields copies the controls into Document, so the container quantity becomes
				// "1" for one list item.
				Call(form, "GetFields");
				var ed = (ED504)form.Document;
				Assert.Equal(new[] { "1111111111", "2222222222", "1", "0001000001", "tslc.001", "PGEvPg==" }, new[] { ed.EDAuthor, ed.ActualReceiver, ed.TSLCContainerQuantity,
					ed.TSLCContainer[0].TerminalSessionNum, ed.TSLCContainer[0].FormatType, ed.TSLCContainer[0].TSLCDocument });
			}
		}

		[Fact]
		public void Ed506AndEd509FormsPutTheIsoMessagesIntoTheirContainers()
		{
			using (var f506 = new ED506Form(null))
			using (var f509 = new ED509Form(null))
			{
				// Each form gets one container message of the given format and base64 body.
				FillContainer(f506, "pacs.008", "PGEvPg==");
				FillContainer(f509, "camt.053", "PGIvPg==");
				var ed506 = (ED506)f506.Document;
				var ed509 = (ED509)f509.Document;
				// The SWIFT BICs in ED506 are the 8-character forms.
				Assert.Equal(new[] { "1111111111", "AAAABBCC", "DDDDEEFF", "2222222222", "1", "pacs.008", "PGEvPg==" }, new[] { ed506.EDAuthor, ed506.SenderSWIFTBIC,
					ed506.ReceiverSWIFTBIC, ed506.ActualReceiver, ed506.ISOContainerQuantity, ed506.ISOContainer[0].FormatType, ed506.ISOContainer[0].ISODocument });
				Assert.Equal(new[] { "1111111111", "1", "camt.053", "PGIvPg==" }, new[] { ed509.EDAuthor, ed509.ISOContainerQuantity, ed509.ISOContainer[0].FormatType, ed509.ISOContainer[0].ISODocument });
			}
		}

		[Fact]
		public void Ed514FormTakesAnMxFileAndItsBicsAndNeedsBothBics()
		{
			string file = Path.GetTempFileName();
			// In this header the BICFI values sit inside FIId and FinInstnId, unlike the flat form
			// the gate tests use.
			File.WriteAllText(file, "<Env><AppHdr><Fr><FIId><FinInstnId><BICFI>AAAABBCC</BICFI></FinInstnId></FIId></Fr><To><FIId><FinInstnId><BICFI>DDDDEEFF</BICFI></FinInstnId></FIId></To>"
				+ "<BizMsgIdr>MX1</BizMsgIdr><MsgDefIdr>pacs.008.001.08</MsgDefIdr></AppHdr><Document/></Env>");
			try
			{
				using (var form = new ED514Form(null))
				{
					object list = Get(form, "_listView");
					// AddFile is private on the list control, so it is called through reflection.
					// It returns true and fills both BIC boxes from the header.
					Assert.True((bool)list.GetType().GetMethod("AddFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { file }));
					Assert.Equal(new[] { "AAAABBCC", "DDDDEEFF" }, new[] { ((Control)Get(form, "cbSWIFTBICSnd")).Text, ((Control)Get(form, "cbSWIFTBICRcv")).Text });
					// An empty receiver BIC makes CheckInput fail even with UIS and receiver
					// filled.
					Text(form, "cbSWIFTBICRcv", "");
					Text(form, "UIS", "1111111111");
					Text(form, "ActualReceiver", "2222222222");
					Assert.False((bool)Call(form, "CheckInput"));
					Text(form, "cbSWIFTBICRcv", "DDDDEEFF");
					Assert.True((bool)Call(form, "CheckInput"));
					Call(form, "GetFields");
					var ed = (ED514)form.Document;
					var mx = ed.SwiftMxContainer.Single();
					Assert.Equal(new[] { "1111111111", "1", "MX1", "pacs.008.001.08", "DDDDEEFF" }, new[] { ed.EDAuthor, ed.SWIFTContainerQuantity, mx.TerminalSessionNum, mx.FormatType, ed.ReceiverSWIFTBIC });
					// The container holds the whole file, encoded as base64.
					Assert.Equal(File.ReadAllBytes(file), Convert.FromBase64String(mx.SWIFTDocument));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void Ed573FormNeedsThePropertyForAPropertyRequestOnly()
		{
			using (var form = new ED573Form(null))
			{
				var request = (ComboBox)Get(form, "DictionRequest");
				// Without any change the request is "1" and no property is set.
				Call(form, "GetFields");
				Assert.Equal(new[] { "1", null }, new[] { ((ED573)form.Document).DictionRequest, ((ED573)form.Document).COSCustomerProperty });
				// Index 2 gives request "3", which demands a property, so CheckInput fails until
				// one is chosen; property index 2 gives "4".
				request.SelectedIndex = 2;
				Assert.False((bool)Call(form, "CheckInput"));
				((ComboBox)Get(form, "CustomerProperty")).SelectedIndex = 2;
				Assert.True((bool)Call(form, "CheckInput"));
				Call(form, "GetFields");
				Assert.Equal(new[] { "3", "4" }, new[] { ((ED573)form.Document).DictionRequest, ((ED573)form.Document).COSCustomerProperty });
			}
		}

		[Fact]
		public void Ed599FormNumbersTheMessageAndValidatesIt()
		{
			using (var form = new ED599Form(null))
			{
				var ed = (ED599)form.Document;
				// The form fills number, author and date as soon as it is created.
				Assert.Equal(new[] { "100", "0123456789", "01.03.2024" }, new[] { ed.EDNo, ed.EDAuthor, ((Control)Get(form, "Date")).Text });
				// The test passes as long as ValidateEd does not throw.
				Call(form, "ValidateEd");
			}
		}
	}
}
