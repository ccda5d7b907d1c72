/*
 * Edits an ED503 document, which bundles SWIFT documents together with sender and receiver
 * identifiers, in a WinForms dialog built on BaseEsidForm. The esid constructor wraps listDocs and
 * both BIC combos in an Ed503ListView helper, loads the document, and fills both combos with the
 * same SwiftBic directory entries. SetFields copies the ED503 held in ed into the controls.
 * GetFields writes the controls back, rebuilding SWIFTContainer from the list rows. CheckInput
 * validates the fields in a fixed order and stops at the first failure, focusing the offending
 * control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using cos.Ufebs;
using obveza.Tools;
using obveza.Ufebs;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Common.UI;
using System.Drawing;
using beltatra.Mon;
using beltatra.Oper.Controls;
using beltatra.Oper.Properties;
using beltatra.Stg;

namespace beltatra.Oper
{
    public sealed class ED503Form : BaseEsidForm
    {
        /// <summary>
        /// Assigned only in the esid constructor, so the toolbar and double-click handlers need a
        /// form created through that constructor; otherwise this field is null.
        /// </summary>
        private readonly Iso20022ListView _listView;

        private System.ComponentModel.IContainer components;
        private Label Date;
        private Label Number;
        private Label label3;
        private Label label1;
        private Label label2;
        private Label label4;
        private Label labelListDoc;
        private ListView listDocs;
        private ColumnHeader clmnDoc;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonAdd;
        private ToolStripButton toolStripButtonDel;
        private AMS.TextBox.IntegerTextBox ActualReceiver;
        private ErrorProvider error;
        private GroupBox groupBox1;
        private Label label7;
        private Label label6;
        private ColumnHeader clmnTermSessionNum;
        private GroupBox groupBox2;
        private ErrorProvider warn;
        private AMS.TextBox.IntegerTextBox UIS;
        private ComboBox cbSWIFTBICRcv;
        private ComboBox cbSWIFTBICSnd;
        private CheckBox cbIsNotice;

        public ED503Form()
        {
            InitializeComponent();
        }

        public ED503Form(Esid esid)
            : this()
        {
            _listView = new Ed503ListView(listDocs, cbSWIFTBICSnd, cbSWIFTBICRcv);

            Initial(esid);
            ActualReceiver.ModifyFlags(0, true);
            // Items are KeyValuePair entries from the directory, so "key" and "value" name their
            // Key and Value properties. Both combos receive the same entries after being cleared.
            cbSWIFTBICRcv.DisplayMember = "key";
            cbSWIFTBICRcv.ValueMember = "value";
            cbSWIFTBICSnd.DisplayMember = "key";
            cbSWIFTBICSnd.ValueMember = "value";
            cbSWIFTBICRcv.Items.Clear();
            cbSWIFTBICSnd.Items.Clear();
            foreach (var item in SwiftBic.Instance.itemsSWIFT)
            {
                cbSWIFTBICRcv.Items.Add(item);
                cbSWIFTBICSnd.Items.Add(item);
            }
        }

        protected override void CreateEsid()
        {
            // The default notice flag comes from configuration as "1" or "0". GetFields later
            // stores null rather than "0" when the box is unchecked.
            ed = new ED503
            {
                IsNotice = Cfg.ConfigMappers.beltatraCfg.Swift.SendNotification ? "1" : "0"
            };
        }

        /// <summary>
        /// Установка значений на форму
        /// </summary>
        protected override void SetFields()
        {
            // The as-cast yields null if ed is not an ED503, and the first property read would
            // then throw.
            var doc = ed as ED503;

            var date = doc.EDDate;
            // Reorders an ISO-style yyyy-MM-dd string into dd.MM.yyyy by position: characters 8–9
            // give the day, 5–6 the month and 0–3 the year. A string shorter than 10 characters
            // throws ArgumentOutOfRangeException.
            Date.Text = date.Substring(8, 2) + "." + date.Substring(5, 2) + "." + date.Substring(0, 4);
            Number.Text = doc.EDNo;

            UIS.Text = doc.EDAuthor;
            ActualReceiver.Text = doc.ActualReceiver;

            cbSWIFTBICSnd.Text = doc.SenderSWIFTBIC;
            cbSWIFTBICRcv.Text = doc.ReceiverSWIFTBIC;

            listDocs.Items.Clear();
            foreach (var it in doc.SWIFTContainer)
            {
                // Each container entry becomes one row. GetFields reads the rows back from
                // SubItems[0], SubItems[1] and Tag, so the helper must keep that layout.
                listDocs.Items.Add(_listView.GetListViewItem(it.TerminalSessionNum, it.FormatType, it.SWIFTDocument));
            }

            // Only the exact string "1" checks the box; "0", null or anything else leaves it
            // unchecked.
            cbIsNotice.Checked = doc.IsNotice == "1";
        }

        /// <summary>
        /// Получение значений с формы
        /// </summary>
        protected override void GetFields()
        {
            var doc = (ED503) ed;
            doc.EDAuthor = UIS.Text;
            doc.ActualReceiver = ActualReceiver.Text;
            doc.SenderSWIFTBIC = cbSWIFTBICSnd.Text;
            doc.ReceiverSWIFTBIC = cbSWIFTBICRcv.Text;

            // Clearing first keeps repeated GetFields calls from duplicating entries.
            doc.SWIFTContainer.Clear();

            foreach (ListViewItem item in listDocs.Items)
            {
                var doc1 = new SwiftContainer(item.SubItems[0].Text, item.SubItems[1].Text, (string)item.Tag);
                doc.SWIFTContainer.Add(doc1);
            }
            // The quantity is kept equal to the rebuilt list, stored as text; for example, three
            // rows give "3".
            doc.SWIFTContainerQuantity = doc.SWIFTContainer.Count.ToString();
            doc.IsNotice = cbIsNotice.Checked ? "1" : null;
        }

        private void listDocs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Delete is usable only while a row is selected.
            toolStripButtonDel.Enabled = listDocs.SelectedIndices.Count > 0;
        }

        /// <summary>
        /// Обработка нажатий на тулбаре
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Clears any empty-list error left by CheckInput before the list changes.
            error.SetError(labelListDoc, "");
            if (e.ClickedItem.Equals(toolStripButtonAdd))
            {
                _listView.AddFilesFromFilesystem();
            }
            else if (e.ClickedItem.Equals(toolStripButtonDel))
            {
                _listView.RemoveFirstSelectedItem();
            }
            UpdateDocsCountLabel(listDocs, labelListDoc, 2);
        }

        /// <summary>
        /// Проверка корректного ввода значений
        /// </summary>
        /// <returns>true - ошибок при вводе нет</returns>
        protected override bool CheckInput()
        {
            // Only the format of UIS and ActualReceiver is checked here. Their presence in the
            // directory is checked further down, and only when UseLogicalCheckInp is on.
            if (string.IsNullOrEmpty(cbSWIFTBICSnd.Text))
            {
                cbSWIFTBICSnd.Focus();
                error.SetError(cbSWIFTBICSnd, Resources.ed503errWrongParamValue);
                return false;
            }

            if (!SoapAddress.IsCorrectlyFormattedUIC(UIS.Text))
            {
                UIS.Focus();
                error.SetError(UIS, Resources.ed503errWrongParamValue);
                return false;
            }

            if (string.IsNullOrEmpty(cbSWIFTBICRcv.Text))
            {
                cbSWIFTBICRcv.Focus();
                error.SetError(cbSWIFTBICRcv, Resources.ed503errWrongParamValue);
                return false;
            }

            if (!SoapAddress.IsCorrectlyFormattedUIC(ActualReceiver.Text))
            {
                ActualReceiver.Focus();
                error.SetError(ActualReceiver, Resources.ed503errWrongParamValue);
                return false;
            }

            // An empty list has no single control to focus, so the error is attached to the label
            // and the Add button is selected instead.
            if (listDocs.Items.Count == 0)
            {
                error.SetError(labelListDoc, Resources.ed503errEmptyDocsList);
                toolStrip1.Focus();
                toolStripButtonAdd.Select();
                return false;
            }

            // A UIS that findUIS cannot resolve is reported in a message box rather than through
            // the error provider.
            if (Cfg.ConfigMappers.beltatraCfg.Processing.UseLogicalCheckInp)
            {
                var swiftBic = SwiftBic.Instance;
                if (swiftBic.findUIS(UIS.Text) == null)
                {
                    MsgBox.Show(String.Format(Resources.errUnknownAuthor, UIS.Text));
                    UIS.Focus();
                    return false;
                }

                if (swiftBic.findUIS(ActualReceiver.Text) == null)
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

        private void ActualReceiver_TextChanged(object sender, EventArgs e)
        {
            // Both providers are handed to the base helper, which updates the marks on the edited
            // control after every change.
            SetErrorToControl(sender, error, warn);
        }

        private void UIS_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
        }

        private void cbSWIFTBICSnd_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
            // Links the sender combo to the UIS field; the receiver combo is linked to
            // ActualReceiver in the same way.
            SetUisToField(cbSWIFTBICSnd, UIS);
        }

        private void cbSWIFTBICRcv_TextChanged(object sender, EventArgs e)
        {
            SetErrorToControl(sender, error, warn);
            SetUisToField(cbSWIFTBICRcv, ActualReceiver);
        }

        private void cbSWIFTBICRcv_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keystrokes are routed through LetterToUpperCase before the combo handles them.
            LetterToUpperCase(e);
        }


        private void cbSWIFTBICSnd_KeyPress(object sender, KeyPressEventArgs e)
        {
            LetterToUpperCase(e);
        }

        private void listDocs_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            // Enforces a 10-pixel minimum so a column dragged to zero width cannot vanish from the
            // header.
            if (listDocs.Columns[e.ColumnIndex].Width < 10)
            {
                listDocs.Columns[e.ColumnIndex].Width = 10;
            }
        }

        private void cbSWIFTBICSnd_DrawItem(object sender, DrawItemEventArgs e)
        {
            // An index of -1 means there is no item to draw, for example in an empty edit portion.
            if (e.Index < 0)
                return;

            var combo = sender as ComboBox;
            if (combo == null)
                return;

            // Each combo item is a directory entry (KeyValuePair) whose Value is an ItemInfo574.
            var item = ((KeyValuePair<string, ItemInfo574>)combo.Items[e.Index]).Value;
            // Long BIC and name pairs are cut off with an ellipsis instead of overflowing the item
            // bounds.
            var format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter };
            var selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            // The background is filled first so that the highlight or window colour replaces any
            // earlier drawing before the text goes on top.
            e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Window, e.Bounds);
            // Text is drawn inside the item's own bounds, so it lines up when the dropdown is
            // scrolled and in the edit portion.
            e.Graphics.DrawString(item.SWIFTBIC + " " + item.Name, combo.Font, selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText,
                e.Bounds, format);
        }

        private void ED503Form_Load(object sender, EventArgs e)
        {
            // Refreshes the count label once the rows loaded by SetFields are in the list.
            UpdateDocsCountLabel(listDocs, labelListDoc, 2);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the error and warn providers, so disposing it releases both.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the dialog. UIS and ActualReceiver are IntegerTextBoxes limited to 10 whole
        /// digits in the range 0 to 9999999999. Each SetChildIndex(…, 0) call moves a control to
        /// the front in turn, so cbIsNotice ends up topmost and the inherited panels sit behind the
        /// added controls.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ED503Form));
            Date = new Label();
            Number = new Label();
            label3 = new Label();
            label1 = new Label();
            label2 = new Label();
            label4 = new Label();
            labelListDoc = new Label();
            listDocs = new ListView();
            clmnTermSessionNum = new ColumnHeader();
            clmnDoc = new ColumnHeader();
            toolStrip1 = new ToolStrip();
            toolStripButtonDel = new ToolStripButton();
            toolStripButtonAdd = new ToolStripButton();
            ActualReceiver = new AMS.TextBox.IntegerTextBox();
            error = new ErrorProvider(components);
            groupBox1 = new GroupBox();
            cbSWIFTBICSnd = new ComboBox();
            UIS = new AMS.TextBox.IntegerTextBox();
            label6 = new Label();
            label7 = new Label();
            groupBox2 = new GroupBox();
            cbSWIFTBICRcv = new ComboBox();
            warn = new ErrorProvider(components);
            cbIsNotice = new CheckBox();
            panelTop.SuspendLayout();
            panelBottom.SuspendLayout();
            toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)error).BeginInit();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)warn).BeginInit();
            SuspendLayout();
            // 
            // panelTop
            // 
            panelTop.Icon = (Icon)resources.GetObject("panelTop.Icon");
            resources.ApplyResources(panelTop, "panelTop");
            // 
            // panelBottom
            // 
            resources.ApplyResources(panelBottom, "panelBottom");
            // 
            // btnOk
            // 
            resources.ApplyResources(btnOk, "btnOk");
            // 
            // btnClose
            // 
            resources.ApplyResources(btnClose, "btnClose");
            // 
            // btnCancel
            // 
            resources.ApplyResources(btnCancel, "btnCancel");
            // 
            // Date
            // 
            Date.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(Date, "Date");
            Date.Name = "Date";
            // 
            // Number
            // 
            Number.BorderStyle = BorderStyle.FixedSingle;
            resources.ApplyResources(Number, "Number");
            Number.Name = "Number";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // labelListDoc
            // 
            resources.ApplyResources(labelListDoc, "labelListDoc");
            labelListDoc.Name = "labelListDoc";
            // 
            // listDocs
            // 
            resources.ApplyResources(listDocs, "listDocs");
            listDocs.Columns.AddRange(new[] { clmnTermSessionNum, clmnDoc });
            listDocs.FullRowSelect = true;
            listDocs.GridLines = true;
            listDocs.HideSelection = false;
            listDocs.Name = "listDocs";
            listDocs.UseCompatibleStateImageBehavior = false;
            listDocs.View = View.Details;
            listDocs.ColumnWidthChanged += listDocs_ColumnWidthChanged;
            listDocs.SelectedIndexChanged += listDocs_SelectedIndexChanged;
            listDocs.DoubleClick += listDocs_DoubleClick;
            // 
            // clmnTermSessionNum
            // 
            resources.ApplyResources(clmnTermSessionNum, "clmnTermSessionNum");
            // 
            // clmnDoc
            // 
            resources.ApplyResources(clmnDoc, "clmnDoc");
            // 
            // toolStrip1
            // 
            resources.ApplyResources(toolStrip1, "toolStrip1");
            toolStrip1.BackColor = Color.Transparent;
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripButtonDel, toolStripButtonAdd });
            toolStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            toolStrip1.Name = "toolStrip1";
            toolStrip1.ItemClicked += toolStrip1_ItemClicked;
            // 
            // toolStripButtonDel
            // 
            toolStripButtonDel.Alignment = ToolStripItemAlignment.Right;
            toolStripButtonDel.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(toolStripButtonDel, "toolStripButtonDel");
            toolStripButtonDel.Name = "toolStripButtonDel";
            // 
            // toolStripButtonAdd
            // 
            toolStripButtonAdd.Alignment = ToolStripItemAlignment.Right;
            toolStripButtonAdd.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(toolStripButtonAdd, "toolStripButtonAdd");
            toolStripButtonAdd.Name = "toolStripButtonAdd";
            // 
            // ActualReceiver
            // 
            ActualReceiver.AllowNegative = true;
            resources.ApplyResources(ActualReceiver, "ActualReceiver");
            ActualReceiver.BorderStyle = BorderStyle.FixedSingle;
            ActualReceiver.DigitsInGroup = 0;
            ActualReceiver.Flags = 0;
            ActualReceiver.MaxDecimalPlaces = 0;
            ActualReceiver.MaxWholeDigits = 10;
            ActualReceiver.Name = "ActualReceiver";
            ActualReceiver.Prefix = "";
            ActualReceiver.RangeMax = 9999999999m;
            ActualReceiver.RangeMin = 0m;
            ActualReceiver.TextChanged += ActualReceiver_TextChanged;
            // 
            // error
            // 
            error.ContainerControl = this;
            // 
            // groupBox1
            // 
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Controls.Add(cbSWIFTBICSnd);
            groupBox1.Controls.Add(UIS);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(label3);
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            // 
            // cbSWIFTBICSnd
            // 
            resources.ApplyResources(cbSWIFTBICSnd, "cbSWIFTBICSnd");
            cbSWIFTBICSnd.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            cbSWIFTBICSnd.AutoCompleteSource = AutoCompleteSource.ListItems;
            cbSWIFTBICSnd.FormattingEnabled = true;
            cbSWIFTBICSnd.Name = "cbSWIFTBICSnd";
            cbSWIFTBICSnd.Sorted = true;
            cbSWIFTBICSnd.DrawItem += cbSWIFTBICSnd_DrawItem;
            cbSWIFTBICSnd.TextChanged += cbSWIFTBICSnd_TextChanged;
            cbSWIFTBICSnd.KeyPress += cbSWIFTBICSnd_KeyPress;
            // 
            // UIS
            // 
            UIS.AllowNegative = true;
            resources.ApplyResources(UIS, "UIS");
            UIS.BorderStyle = BorderStyle.FixedSingle;
            UIS.DigitsInGroup = 0;
            UIS.Flags = 0;
            UIS.MaxDecimalPlaces = 0;
            UIS.MaxWholeDigits = 10;
            UIS.Name = "UIS";
            UIS.Prefix = "";
            UIS.RangeMax = 9999999999m;
            UIS.RangeMin = 0m;
            UIS.TextChanged += UIS_TextChanged;
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // groupBox2
            // 
            resources.ApplyResources(groupBox2, "groupBox2");
            groupBox2.Controls.Add(cbSWIFTBICRcv);
            groupBox2.Controls.Add(ActualReceiver);
            groupBox2.Controls.Add(label7);
            groupBox2.Controls.Add(label4);
            groupBox2.Name = "groupBox2";
            groupBox2.TabStop = false;
            // 
            // cbSWIFTBICRcv
            // 
            resources.ApplyResources(cbSWIFTBICRcv, "cbSWIFTBICRcv");
            cbSWIFTBICRcv.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            cbSWIFTBICRcv.AutoCompleteSource = AutoCompleteSource.ListItems;
            cbSWIFTBICRcv.FormattingEnabled = true;
            cbSWIFTBICRcv.Name = "cbSWIFTBICRcv";
            cbSWIFTBICRcv.Sorted = true;
            cbSWIFTBICRcv.TextChanged += cbSWIFTBICRcv_TextChanged;
            cbSWIFTBICRcv.KeyPress += cbSWIFTBICRcv_KeyPress;
            // 
            // warn
            // 
            warn.ContainerControl = this;
            resources.ApplyResources(warn, "warn");
            // 
            // cbIsNotice
            // 
            resources.ApplyResources(cbIsNotice, "cbIsNotice");
            cbIsNotice.Name = "cbIsNotice";
            cbIsNotice.UseVisualStyleBackColor = true;
            // 
            // ED503Form
            // 
            AcceptButtonVisible = true;
            AutoScaleMode = AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            Controls.Add(cbIsNotice);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(toolStrip1);
            Controls.Add(listDocs);
            Controls.Add(Date);
            Controls.Add(Number);
            Controls.Add(labelListDoc);
            Controls.Add(label1);
            Controls.Add(label2);
            Name = "ED503Form";
            ShowIcon = false;
            Load += ED503Form_Load;
            Controls.SetChildIndex(panelBottom, 0);
            Controls.SetChildIndex(panelTop, 0);
            Controls.SetChildIndex(label2, 0);
            Controls.SetChildIndex(label1, 0);
            Controls.SetChildIndex(labelListDoc, 0);
            Controls.SetChildIndex(Number, 0);
            Controls.SetChildIndex(Date, 0);
            Controls.SetChildIndex(listDocs, 0);
            Controls.SetChildIndex(toolStrip1, 0);
            Controls.SetChildIndex(groupBox1, 0);
            Controls.SetChildIndex(groupBox2, 0);
            Controls.SetChildIndex(cbIsNotice, 0);
            panelTop.ResumeLayout(false);
            panelBottom.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)error).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)warn).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
