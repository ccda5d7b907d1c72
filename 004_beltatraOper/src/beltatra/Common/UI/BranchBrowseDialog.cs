/*
 * Dialog that lists the configured client entries, splits each one at '#' into a UIC and a name,
 * and returns the chosen UIC. Load fills the list, OK is enabled only while an item is selected,
 * and a double-click closes the dialog with OK.
 */
namespace beltatra.Common.UI
{
    using Cfg.ConfigMappers;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using beltatra.Oper.Properties;

    public class BranchBrowseDialog : GradientDialog
    {
        private IContainer components;

        private ListView lvUIS;
        private ColumnHeader chUIS;
        private ColumnHeader chName;

        public BranchBrowseDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the UIC text of the selected item, or an empty string when nothing is selected.
        /// </summary>
        public string SelectedUis => lvUIS.SelectedItems.Count > 0 ? lvUIS.SelectedItems[0].Text : string.Empty;

        private void listView1_SizeChanged(object sender, EventArgs e)
        {
            // A width of -2 makes the name column fill the remaining width each time the list is
            // resized.
            chName.Width = -2;
        }

        private void RefreshList()
        {
            lvUIS.Items.Clear();
            foreach (var uis in beltatraCfg.ClientInfo.ClientList)
            {
                // Example: "123#Main branch" gives UIC "123" and name "Main branch". An entry
                // without '#' shows no name, and anything after a second '#' is dropped.
                var checkedbanks = uis.Split("#".ToCharArray());

                var lvi = new ListViewItem(checkedbanks[0]);
                if (checkedbanks.Length > 1)
                {
                    lvi.SubItems.Add(checkedbanks[1]);
                }
                lvUIS.Items.Add(lvi);
            }
            // Also runs after each refill, so an empty list leaves OK disabled.
            UpdateUI();
        }

        private void UisListEditor_Load(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void UpdateUI()
        {
            AcceptButtonEnabled = lvUIS.SelectedItems.Count > 0;
        }

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void listView_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Closes with OK; SelectedUis then reads the item the double-click selected.
            DialogResult = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lvUIS = new ListView();
            chUIS = new ColumnHeader();
            chName = new ColumnHeader();
            ((System.Windows.Forms.Control)panelTop).SuspendLayout();
            ((System.Windows.Forms.Control)panelBottom).SuspendLayout();
            base.SuspendLayout();
            ((System.Windows.Forms.Control)panelTop).Size = new System.Drawing.Size(449, 40);
            ((System.Windows.Forms.Control)panelTop).Text = global::beltatra.Oper.Properties.Resources.bbBranchesList;
            ((System.Windows.Forms.Control)panelBottom).Location = new System.Drawing.Point(0, 281);
            ((System.Windows.Forms.Control)panelBottom).Size = new System.Drawing.Size(449, 40);
            ((System.Windows.Forms.Button)btnOk).DialogResult = System.Windows.Forms.DialogResult.OK;
            ((System.Windows.Forms.Control)btnOk).Location = new System.Drawing.Point(249, 4);
            ((System.Windows.Forms.Control)btnOk).Text = "OK";
            btnClose.Location = new System.Drawing.Point(425, 4);
            ((System.Windows.Forms.Button)btnCancel).DialogResult = System.Windows.Forms.DialogResult.Cancel;
            ((System.Windows.Forms.Control)btnCancel).Location = new System.Drawing.Point(349, 4);
            ((System.Windows.Forms.Control)btnCancel).Text = global::beltatra.Oper.Properties.Resources.bbClose;
            lvUIS.Columns.AddRange(new ColumnHeader[] { chUIS, chName });
            lvUIS.Dock = System.Windows.Forms.DockStyle.Fill;
            lvUIS.FullRowSelect = true;
            lvUIS.GridLines = true;
            lvUIS.HideSelection = false;
            lvUIS.Location = new System.Drawing.Point(0, 40);
            lvUIS.MultiSelect = false;
            lvUIS.Name = "lvUIS";
            lvUIS.Size = new System.Drawing.Size(449, 241);
            lvUIS.TabIndex = 104;
            lvUIS.UseCompatibleStateImageBehavior = false;
            lvUIS.View = System.Windows.Forms.View.Details;
            lvUIS.SelectedIndexChanged += new System.EventHandler(listView_SelectedIndexChanged);
            lvUIS.SizeChanged += new System.EventHandler(listView1_SizeChanged);
            lvUIS.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(listView_MouseDoubleClick);
            chUIS.Text = global::beltatra.Oper.Properties.Resources.bbUIC;
            chUIS.Width = 100;
            chName.Text = global::beltatra.Oper.Properties.Resources.bbName;
            chName.Width = 319;
            AcceptButton = (System.Windows.Forms.IButtonControl)btnOk;
            AcceptButtonText = "OK";
            AcceptButtonVisible = true;
            AssignAcceptButton = true;
            AssignCancelButton = true;
            CancelButton = (System.Windows.Forms.IButtonControl)btnCancel;
            CancelButtonText = global::beltatra.Oper.Properties.Resources.bbClose;
            Caption = global::beltatra.Oper.Properties.Resources.bbBranchesList;
            ((System.Windows.Forms.Control)this).ClientSize = new System.Drawing.Size(449, 321);
            Controls.Add((System.Windows.Forms.Control)(object)lvUIS);
            ((System.Windows.Forms.Control)this).Name = "BranchBrowseDialog";
            Load += new System.EventHandler(UisListEditor_Load);
            Controls.SetChildIndex((System.Windows.Forms.Control)(object)panelBottom, 0);
            Controls.SetChildIndex((System.Windows.Forms.Control)(object)panelTop, 0);
            Controls.SetChildIndex((System.Windows.Forms.Control)(object)lvUIS, 0);
            ((System.Windows.Forms.Control)panelTop).ResumeLayout(false);
            ((System.Windows.Forms.Control)panelBottom).ResumeLayout(false);
            ((System.Windows.Forms.Control)this).ResumeLayout(false);
        }

    }

}
