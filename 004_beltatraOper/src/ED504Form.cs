/*
 * Edits an ED504, a container of TSLC messages: the sender and receiver UIS and the list of
 * messages, with no SWIFT BIC pickers. SetFields shows the container's entries as list rows
 * through ShowContainer, and GetFields rebuilds the entries from those rows through Messages.
 */
using System.Linq;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using beltatra.Oper.Controls;
using beltatra.Oper.Properties;
using cos.Ufebs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Oper
{
	/// <summary>TSLC messages to a receiver; a message's header gives its session number and format.</summary>
	public sealed class ED504Form : ContainerEsidForm
	{
		/// <summary>
		/// Label case 3, no BIC pickers, so cbSWIFTBICSnd and cbSWIFTBICRcv stay null.
		/// </summary>
		public ED504Form(Esid esid) : base(3, false, Resources.ed504errEmptyDocList)
		{
			// The configuration sets no limit for TSLC messages.
			_listView = new Iso20022ListView(listDocs, new Ed506IsoAttributesParser(), DocTypes.ED504, Resources.Add, 0, 0);
			Initial(esid);
		}

		protected override void CreateEsid()
		{
			ed = new ED504();
		}

		protected override void SetFields()
		{
			var doc = (ED504)ed;
			// The two BICs are passed as null and never used, since ShowContainer sets them only
			// when the pickers exist.
			ShowContainer(doc.ActualReceiver, null, null, doc.TSLCContainer.Select(c => new[] { c.TerminalSessionNum, c.FormatType, c.TSLCDocument }));
		}

		protected override void GetFields()
		{
			var doc = (ED504)ed;
			doc.EDAuthor = UIS.Text;
			doc.ActualReceiver = ActualReceiver.Text;
			// Cleared first so the container holds just the list's rows; the quantity then counts
			// them, e.g. three rows give "3".
			doc.TSLCContainer.Clear();
			doc.TSLCContainer.AddRange(Messages.Select(m => new TslcContainer { TerminalSessionNum = m[0], FormatType = m[1], TSLCDocument = m[2] }));
			doc.TSLCContainerQuantity = doc.TSLCContainer.Count.ToString();
		}

		protected override void ValidateEd()
		{
			XmlValidators.TslcValidator.ValidateEsid(Document);
		}
	}
}
