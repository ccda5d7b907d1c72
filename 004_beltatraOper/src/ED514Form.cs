/*
 * Builds and edits an ED514, which carries SWIFT MX messages as containers. Its base class owns
 * the list view and the BIC boxes. CreateEsid seeds the notice flag from the SWIFT MX
 * configuration. SetFields copies the document into the controls, and GetFields copies the
 * controls back. CheckInput requires both BICs before the base checks run.
 */
using System.Linq;
using System.Windows.Forms;
using beltatra.Cfg.ConfigMappers;
using beltatra.Oper.Controls;
using beltatra.Oper.Properties;
using cos.Ufebs;
using obveza.Ufebs;

namespace beltatra.Oper
{
	/// <summary>SWIFT MX messages to a receiver, as ED503Form takes SWIFT MT ones: both BICs are required.</summary>
	public sealed class ED514Form : ContainerEsidForm
	{
		private readonly CheckBox cbIsNotice = new CheckBox { Text = Resources.formIsNotice, AutoSize = true };

		public ED514Form(Esid esid) : base(4, true, Resources.ed514errEmptyDocList)
		{
			AddRow(null, cbIsNotice);
			_listView = new Ed514ListView(listDocs, cbSWIFTBICSnd, cbSWIFTBICRcv);
			Initial(esid);
		}

		protected override void CreateEsid()
		{
			ed = new ED514 { IsNotice = beltatraCfg.SwiftMx.SendNotification ? "1" : "0" };
		}

		protected override void SetFields()
		{
			var doc = (ED514)ed;
			// Each container becomes a three-string row: session number, format type and document.
			// GetFields reads the rows back in this order as m[0], m[1] and m[2].
			ShowContainer(doc.ActualReceiver, doc.SenderSWIFTBIC, doc.ReceiverSWIFTBIC, doc.SwiftMxContainer.Select(c => new[] { c.TerminalSessionNum, c.FormatType, c.SWIFTDocument }));
			cbIsNotice.Checked = doc.IsNotice == "1";
		}

		protected override void GetFields()
		{
			var doc = (ED514)ed;
			doc.EDAuthor = UIS.Text;
			doc.ActualReceiver = ActualReceiver.Text;
			doc.SenderSWIFTBIC = cbSWIFTBICSnd.Text;
			doc.ReceiverSWIFTBIC = cbSWIFTBICRcv.Text;
			// Clearing first keeps a repeated GetFields from adding the containers twice.
			doc.SwiftMxContainer.Clear();
			doc.SwiftMxContainer.AddRange(Messages.Select(m => new SwiftMxContainer(m[0], m[1], m[2])));
			// The quantity is counted from the rebuilt list, so three rows give "3".
			doc.SWIFTContainerQuantity = doc.SwiftMxContainer.Count.ToString();
			// An unchecked box stores null, not the "0" that CreateEsid may have set.
			doc.IsNotice = cbIsNotice.Checked ? "1" : null;
		}

		protected override bool CheckInput()
		{
			// The sender is checked first, so when both boxes are empty only the sender's box is
			// refused.
			if (cbSWIFTBICSnd.Text.Length == 0)
				return Refuse(cbSWIFTBICSnd, Resources.ed503errWrongParamValue);
			if (cbSWIFTBICRcv.Text.Length == 0)
				return Refuse(cbSWIFTBICRcv, Resources.ed503errWrongParamValue);
			return base.CheckInput();
		}
	}
}
