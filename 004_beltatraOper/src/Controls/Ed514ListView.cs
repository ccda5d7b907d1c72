using System.IO;
using System.Windows.Forms;

using beltatra.Cfg.ConfigMappers;
using beltatra.Oper.Properties;

using obveza.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Oper.Controls
{
	/// <summary>
	/// SWIFT MX messages of an ED514, within the [SwiftMx] limits: a row takes BizMsgIdr and MsgDefIdr of the
	/// AppHdr, the Tag the message as base64. Empty sender and receiver BIC boxes are filled from the AppHdr.
	/// </summary>
	internal class Ed514ListView : Iso20022ListView
	{
		private readonly ComboBox _senderBic;
		private readonly ComboBox _receiverBic;

		public Ed514ListView(ListView docsList, ComboBox senderBic, ComboBox receiverBic)
			: base(docsList, null, DocTypes.ED514, Resources.Add,
				beltatraCfg.SwiftMx.SizeCheck ? beltatraCfg.SwiftMx.Size : 0,
				beltatraCfg.SwiftMx.CountCheck ? beltatraCfg.SwiftMx.Count : 0)
		{
			_senderBic = senderBic;
			_receiverBic = receiverBic;
		}

		protected override bool AddFile(string filename)
		{
			var sd = new SwiftMxDocument();
			using (FileStream fs = File.OpenRead(filename))
			{
				if (!sd.Load(fs))
					return ShowMessageBox(Path.GetFileName(filename) + ": " + sd.ErrorMsg);
			}
			SwiftMxHeader h = sd.SwiftMxHeader;
			if (!CheckDocRequisites(filename, h.BizMsgIdr, h.MsgDefIdr))
				return false;
			_docsListView.Items.Add(GetListViewItem(h.BizMsgIdr, h.MsgDefIdr, sd.Base64Document));
			if (_senderBic.Text.Length == 0)
				_senderBic.Text = h.BicFiSender;
			if (_receiverBic.Text.Length == 0)
				_receiverBic.Text = h.BicFiReceiver;
			return true;
		}
	}
}
