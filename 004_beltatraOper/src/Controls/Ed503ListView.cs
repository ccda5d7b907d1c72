using System;
using System.IO;
using System.Windows.Forms;

using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Oper.Properties;

using cos.Ufebs.SWIFT;
using obveza.Ufebs.Enums;

namespace beltatra.Oper.Controls
{
    /// <summary>
    /// SWIFT MT messages of an ED503: a row takes the session number of block 1 and "MT" with the
    /// type of block 2, the Tag the message text. Empty sender and receiver BIC boxes are filled
    /// from the message's LT addresses.
    /// </summary>
    internal class Ed503ListView : Iso20022ListView
    {
        private readonly ComboBox _senderBic;
        private readonly ComboBox _receiverBic;

        public Ed503ListView(ListView docsList, ComboBox senderBic, ComboBox receiverBic)
            : base(docsList, null, DocTypes.ED503, Resources.Add,
                beltatraCfg.Swift.SizeCheck ? beltatraCfg.Swift.Size : 0,
                beltatraCfg.Swift.CountCheck ? beltatraCfg.Swift.Count : 0)
        {
            _senderBic = senderBic;
            _receiverBic = receiverBic;
        }

        protected override bool AddFile(string filename)
        {
            var sd = new SwiftDocument();
            using (FileStream fs = File.OpenRead(filename))
            {
                if (!sd.Load(fs))
                    return ShowMessageBox(Path.GetFileName(filename) + ": " + sd.ErrorMsg);
            }
            bool h1 = sd.H1 != null && sd.H1.IsCorrect;
            bool h2 = sd.H2 != null && sd.H2.IsCorrect;
            if (!CheckDocRequisites(filename, h1 ? sd.H1.TerminalSessionNum : null, h2 ? "MT" + sd.H2.MsgType : null))
                return false;

            _docsListView.Items.Add(GetListViewItem(sd.H1.TerminalSessionNum, "MT" + sd.H2.MsgType, sd.Swift));
            if (_senderBic.Text.Length == 0)
                _senderBic.Text = Bic(sd.H1);
            // Block 2 names the receiver only in an input message.
            if (_receiverBic.Text.Length == 0 && sd.H2.IOID == "I")
                _receiverBic.Text = Bic(sd.H2);
            return true;
        }

        /// <summary>The BIC of an LT address as the directory knows it: 11 characters, else 8.</summary>
        private static string Bic(ASwiftHeader header)
        {
            return SwiftBic.Instance.find(header.LTCode11) != null ? header.LTCode11 : header.LTCode8;
        }

        protected override long ItemSize(string document)
        {
            return document.Length;
        }

        /// <summary>The report view reads base64, so the MT text is handed to it encoded.</summary>
        public override void ShowDoc(bool deleteFile = false)
        {
            if (_docsListView.SelectedItems.Count == 0)
                return;
            ListViewItem item = _docsListView.SelectedItems[0];
            var text = (string)item.Tag;
            item.Tag = Convert.ToBase64String(_win1251.GetBytes(text));
            try
            {
                base.ShowDoc(deleteFile);
            }
            finally
            {
                item.Tag = text;
            }
        }
    }
}
