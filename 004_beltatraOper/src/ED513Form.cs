/*
 * ED513Form edits an ED513 document: its constructor wraps listDocs in an Iso20022ListView and
 * fills both SWIFT BIC combo boxes from SwiftBic.Instance.itemsSWIFT. SetFields copies the
 * document held in ed into the controls, and GetFields writes the controls back into ed,
 * rebuilding the ISO container list from the list view rows. CheckInput checks the two UIS fields
 * and the document list before the document is accepted, and ValidateEd checks the whole document
 * against the ISO validator. Text-changed and key-press handlers keep the error markers, the UIS
 * fields and the letter case in step with what the user types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AMS.TextBox;
using cos.Ufebs;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.Tools.XmlValidation;
using beltatra.Common.UI;
using beltatra.Oper.Controls;
using beltatra.Oper.Properties;
using obveza.Tools;
using obveza.Ufebs;


namespace beltatra.Oper
{
	public partial class ED513Form : BaseEsidForm
    {
        /// <summary>
		/// Содержит представление контейнера баинарных данных
		/// </summary>
		private readonly Iso20022ListView _listView;
		/// <summary>
		/// Хранит описание атрибутов контейнера
		/// </summary>
        private static readonly Iso20022AttributesParser IsoAttributesParser = new Ed513IsoAttributesParser();


		public ED513Form()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only this constructor creates _listView; the parameterless one leaves it null. SetFields
		/// relies on it, so it is assigned before Initial runs.
		/// </summary>
		public ED513Form(Esid esid) : this()
		{
			_listView = new Iso20022ListView(listDocs, IsoAttributesParser, obveza.Ufebs.Enums.DocTypes.ED513, Resources.Add, beltatraCfg.Ufebs.Ed513MaxSize, 0);

			Initial(esid);

			ActualReceiver.ModifyFlags(0, true);
            // The items are KeyValuePair<string, ItemInfo574> entries, as cbSWIFTBICSnd_DrawItem
            // casts them, and the combo box displays their key.
            cbSWIFTBICRcv.DisplayMember = "key";
            cbSWIFTBICRcv.ValueMember = "value";
            
            cbSWIFTBICSnd.DisplayMember = "key";
            cbSWIFTBICSnd.ValueMember = "value";

			cbSWIFTBICRcv.Items.Clear();
			cbSWIFTBICSnd.Items.Clear();

			// Both combo boxes get the same entries, and Sorted orders them by their displayed
			// text.
			foreach (var swiftItem in SwiftBic.Instance.itemsSWIFT)
			{
                cbSWIFTBICRcv.Items.Add(swiftItem);
				cbSWIFTBICSnd.Items.Add(swiftItem);
			}
			
		}

		protected override void CreateEsid()
		{
			ed = new ED513();
		}

		protected override void SetFields()
		{
			ED513 esid1 = (ED513) ed;
			string edDate = esid1.EDDate;
			Number.Text = esid1.EDNo;
			// EDDate is read as "YYYY-MM-DD" and shown as "DD.MM.YYYY". A value shorter than ten
			// characters makes Substring throw.
			Date.Text = edDate.Substring(8, 2) + "." + edDate.Substring(5, 2) + "." + edDate.Substring(0, 4);
			UIS.Text = esid1.EDAuthor;

            ActualReceiver.Text = esid1.ActualReceiver;
            cbSWIFTBICSnd.Text = esid1.SenderSWIFTBIC;
            cbSWIFTBICRcv.Text = esid1.ReceiverSWIFTBIC;

            listDocs.Items.Clear();
			foreach (var iso in esid1.ISOContainer)
				listDocs.Items.Add(_listView.GetListViewItem(iso.TerminalSessionNum, iso.FormatType, iso.ISODocument));
		}

		protected override void GetFields()
        {
            ED513 esid = (ED513)ed;
            esid.EDAuthor = UIS.Text;
            esid.ActualReceiver = ActualReceiver.Text;
            // An empty combo box text is stored as null, not as an empty string.
            if (cbSWIFTBICSnd.Text == String.Empty)
            {
                esid.SenderSWIFTBIC = null;
            }
            else
            {
                esid.SenderSWIFTBIC = cbSWIFTBICSnd.Text;
            }
            if (cbSWIFTBICRcv.Text == String.Empty)
            {
                esid.ReceiverSWIFTBIC = null;
            }
            else
            {
                esid.ReceiverSWIFTBIC = cbSWIFTBICRcv.Text;
            }

            // Each row becomes one container: the first column is the terminal session number, the
            // second is the format type, and the Tag holds the document text. This is the same
            // order SetFields passes to GetListViewItem.
            esid.ISOContainer.Clear();
			foreach (ListViewItem li in listDocs.Items)
			{
				var iso = new ED513IsoContainer(li.SubItems[0].Text, li.SubItems[1].Text, (string)li.Tag);
				esid.ISOContainer.Add(iso);
			}
			// The quantity is the row count as text, so three rows give "3".
			esid.ISOContainerQuantity = esid.ISOContainer.Count.ToString();
		}

		private void listDocs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Delete is enabled only while at least one row is selected.
			toolStripButtonDel.Enabled = listDocs.SelectedIndices.Count > 0;
		}

		private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The old list error is cleared before the add or remove, and the count label is
			// refreshed after either one.
			error.SetError(labelListDoc, "");
			if (e.ClickedItem.Equals(toolStripButtonAdd))
				_listView.AddFilesFromFilesystem();
			else if (e.ClickedItem.Equals(toolStripButtonDel))
				_listView.RemoveFirstSelectedItem();
			UpdateDocsCountLabel(listDocs, labelListDoc, 1);
		}

		protected override void ValidateEd()
		{
			XmlValidators.IsoValidator.ValidateEsid(Document);
		}

		protected override bool CheckInput()
		{
			// Checks run in order, and the first failure focuses its control and returns false, so
			// only one problem is reported at a time.
			if (!SoapAddress.IsCorrectlyFormattedUIC(UIS.Text))
			{
				UIS.Focus();
				error.SetError(UIS, Resources.ed506InvalidParamValue);
				return false;
			}

			if (!SoapAddress.IsCorrectlyFormattedUIC(ActualReceiver.Text))
			{
				ActualReceiver.Focus();
				error.SetError(ActualReceiver, Resources.ed506InvalidParamValue);
				return false;
			}

			// An empty list is flagged on its label, and focus moves to the Add button.
			if (listDocs.Items.Count == 0)
			{
				error.SetError(labelListDoc, Resources.ed506errEmptyDocList);
				toolStrip1.Focus();
				toolStripButtonAdd.Select();
				return false;
			}

            // The lookups in the SWIFT BIC registry run only when the configuration enables
            // logical input checks, and they report through a message box rather than the error
            // provider.
            if (beltatraCfg.Processing.UseLogicalCheckInp)
            {
                var swiftBicClass = SwiftBic.Instance;
                if (swiftBicClass.findUIS(UIS.Text) == null)
                {
                    MsgBox.Show(String.Format(Resources.errUnknownAuthor, UIS.Text));
                    UIS.Focus();
                    return false;
                }

                if (swiftBicClass.findUIS(ActualReceiver.Text) == null)
                {
                    MsgBox.Show(String.Format(Resources.errUnknownReceiver, ActualReceiver.Text));
                    ActualReceiver.Focus();
                    return false;
                }
            }

			return true;
		}

		private void listDocs_DoubleClick(object sender, EventArgs e)
		{
			_listView.ShowDoc(false);
		}

        /// <summary>
        /// Changing the sender BIC hands the combo box and the author UIS box to SetUisToField.
        /// </summary>
        private void cbSWIFTBICSnd_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
            SetUisToField(cbSWIFTBICSnd, UIS);
        }

        private void cbSWIFTBICRcv_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
            SetUisToField(cbSWIFTBICRcv, ActualReceiver);
        }

        /// <summary>
        /// Each typed key goes through LetterToUpperCase.
        /// </summary>
        private void cbSWIFTBICRcv_KeyPress(object sender, KeyPressEventArgs e)
        {
            LetterToUpperCase(e);
        }

        private void cbSWIFTBICSnd_KeyPress(object sender, KeyPressEventArgs e)
        {
            LetterToUpperCase(e);
        }

        private void UIS_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
        }

        private void ActualReceiver_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
        }

        private void listDocs_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // A column dragged narrower than 10 pixels is set back to 10, so it can't vanish.
            if (listDocs.Columns[e.ColumnIndex].Width < 10)
                listDocs.Columns[e.ColumnIndex].Width = 10;

        }

        private void cbSWIFTBICSnd_DrawItem(object sender, DrawItemEventArgs e)
        {
            // A negative index means there is no item to draw.
            if (e.Index < 0)
                return;

            var cb = sender as ComboBox;
            if (cb == null)
                return;

            var swiftItem = (ItemInfo574)((KeyValuePair<string, ItemInfo574>)cb.Items[e.Index]).Value;
            var sf = new StringFormat
            {
                Trimming = StringTrimming.EllipsisCharacter
            };
            bool selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
            // Selected rows use the system highlight colours, and the text "BIC Name" is trimmed
            // with an ellipsis to fit the bounds.
            e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, e.Bounds);
            e.Graphics.DrawString(swiftItem.SWIFTBIC + " " + swiftItem.Name, cb.Font, selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText, e.Bounds, sf);
        }

        private void ED513Form_Load(object sender, EventArgs e)
        {
            // The document count label is shown on load, before any add or remove.
            UpdateDocsCountLabel(listDocs, labelListDoc, 1);
        }
    }
}
