/*
 * Shows text reports held by the static DocBrowser class in a virtual list view, one row per
 * string, with a toolbar for saving, printing, choosing a font, switching between table and detail
 * modes and moving between report fragments. ShowString stores an array of lines in arrStr and
 * resizes the virtual list; RetrieveVirtualItem then builds each row on demand from that array.
 * Much of the state is shared through statics: Viewer holds the active form, Table reads and
 * writes that form's table button, and fragment position and count live in DocBrowser. Window
 * bounds, view mode and font are read from user options on Load and written on Closing; Closed
 * then clears Viewer and releases DocBrowser's stream and report list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using beltatra.Common.UI;
using beltatra.Usr;
using obveza.Tools;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    internal partial class DocBrowserForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// Holds the search dialog most recently opened by procWinSearch so that FormClosed can
        /// close it along with this form.
        /// </summary>
        FormSearchDialog FindPanel;


        readonly FontDialog _fontDialog = new LocalizedFontDialog();
        readonly SaveFileDialog _saveFileDialog = LocalizedSaveFileDialog.Create();

        /// <summary>
        /// Lines of the fragment on screen; the virtual list reads rows from this array by index,
        /// so it must stay set while VirtualListSize is non-zero.
        /// </summary>
        public string[] arrStr = null;


        //=================================================================
        internal DocBrowserForm()
        {
            InitializeComponent();

            _fontDialog.Font = new System.Drawing.Font("Courier New", 10, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(204)));
            Icon = beltatraRes.TitleIcon;
            Text = beltatraRes.Title + Resources.docViewingMess;

            // Viewer may not be assigned yet at this point, which is why ChangeStateBtns has a
            // branch that reads the table mode straight from the options.
            ChangeStateBtns();
        }


        static internal bool PrintEnabled { get; set; } = true;


        void ApplyOptions()
        {
            try
            {
                // Position is stored as four integers in the order Left, Top, Width, Height; any
                // other count leaves the designer bounds unchanged.
                int[] loc = UserOptions.ParseParamString(BeltatraUsr.Options.Get("DocBrowser", "Position", "200,100,800,600"));
                if (loc.Length == 4)
                {
                    Left = loc[0];
                    Top = loc[1];
                    Width = loc[2];
                    Height = loc[3];
                }

                // Table goes through Viewer, so Viewer must already point at this form; a failure
                // at any step is swallowed by the empty catch and skips the remaining settings,
                // including the font.
                Table = Convert.ToBoolean(BeltatraUsr.Options.Get("DocBrowser", "TableView", "false"));

                string family = BeltatraUsr.Options.Get("DocBrowser", "FontFamily", "Courier New");
                float size = (float)(Convert.ToDouble(BeltatraUsr.Options.Get("DocBrowser", "FontSize", "10")));
                FontStyle style = (FontStyle)Enum.Parse(typeof(FontStyle), BeltatraUsr.Options.Get("DocBrowser", "FontStyle", "Regular"));
                Font font = new Font(family, size, style);

                listView.Font = font;
            }
            catch { }
        }

        void StoreOptions()
        {
            // Bounds are saved only in the normal window state, so minimized or maximized bounds
            // never replace the last normal ones.
            if (WindowState != FormWindowState.Minimized && WindowState != FormWindowState.Maximized)
                BeltatraUsr.Options.Set("DocBrowser", "Position", UserOptions.MergeParamString(
                        new[] { Left, Top, Width, Height }));

            BeltatraUsr.Options.Set("DocBrowser", "TableView", Table.ToString());

            BeltatraUsr.Options.Set("DocBrowser", "FontFamily", listView.Font.FontFamily.Name);
            BeltatraUsr.Options.Set("DocBrowser", "FontSize", listView.Font.Size.ToString());
            BeltatraUsr.Options.Set("DocBrowser", "FontStyle", listView.Font.Style.ToString());
        }

        /// <summary>
        /// Wired to the form, the toolbar and the list view, so Esc closes and Ctrl+F opens search
        /// whichever of them has focus.
        /// </summary>
        void DocBrowserForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                Close();
            }
            else if (e.KeyCode == Keys.F && e.Control)
            {
                procWinSearch();
            }
        }

        void DocBrowser_Load(object sender, EventArgs e)
        {
            ApplyOptions();
            Viewer.listView.Columns[0].Width = SetColumnWidth(DocBrowser.MaximalString);
        }

        int SetColumnWidth(string maxStr)
        {
            // Inserts "!" before the last character (for "abc" this gives "ab!c"), measures the
            // result in the list font and adds 100 pixels; -1 is returned on failure, which
            // WinForms treats as auto-size to the widest item.
            maxStr = maxStr.Insert((maxStr.Length > 0) ? maxStr.Length - 1 : 0, "!");
            try
            {
                SizeF maxStrWidth;
                using (Graphics g = Viewer.listView.CreateGraphics())
                    maxStrWidth = g.MeasureString(maxStr, Viewer.listView.Font);
                return (Convert.ToInt32(maxStrWidth.Width) + 100);

            }
            catch { return -1; }
        }

        /// <summary>
        /// Runs after Closing, so StoreOptions there can still read Table through Viewer before
        /// Viewer is cleared here.
        /// </summary>
        void DocBrowser_Closed(object sender, EventArgs e)
        {
            try
            {
                Viewer = null;
                DocBrowser.arrStrRep.Clear();
                if (DocBrowser.streamInData != null)
                {
                    DocBrowser.streamInData.Close();
                    DocBrowser.streamInData = null;
                }
                DocBrowser.FreeMemory();

            }
            catch { }
        }

        void DocBrowserForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                StoreOptions();
                if (DocBrowser.streamInData != null)
                {
                    DocBrowser.streamInData.Close();
                }
                DocBrowser.DelAllTmpFile();
                Viewer.listView.Clear();
            }
            catch { }
        }
        //=================================================================
        internal void ShowString(string[] arrayStr)
        {
            // Replaces the displayed lines with the given array and refreshes the list.
            arrStr = arrayStr;
            ShowString();
        }

        internal void ShowString()
        {
            ChangeStateBtns();
            // Setting the size to zero first makes the list request every row again, even when the
            // new array has as many lines as the old one.
            Viewer.listView.VirtualListSize = 0;
            Viewer.listView.VirtualListSize = arrStr.Length;
            Viewer.listView.Columns[0].Width = SetColumnWidth(DocBrowser.MaximalString);
        }

        //=================================================================
        void RefreshText()
        {
            // Re-renders from the open data stream through DocBrowser.ShowStream after a mode
            // change; nothing happens when there is no stream or it is empty.
            if ((DocBrowser.streamInData != null) && (DocBrowser.streamInData.Length > 0))
                DocBrowser.ShowStream(DocBrowser.streamInData, false, false);
        }
        //=================================================================
        static internal DocBrowserForm Viewer { get; set; } = null;
        //=================================================================
        private void toolBar_ButtonClick(object sender,
                                            System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {
            // Indices follow the order of toolBar.Items in InitializeComponent; separators sit at
            // 1, 4, 6 and 9, so reordering the toolbar means renumbering these cases.
            switch (toolBar.Items.IndexOf(e.ClickedItem))
            {
                case 0: procExit(); break;

                case 2: procSave(); break;
                case 3: procPrint(); break;

                case 5: procCaseFont(); break;

                case 7: procPacketTable(); break;
                case 8: procPacketDetail(); break;

                case 10: procBegin(); break;
                case 11: procBackDoc(); break;
                case 12: procNextDoc(); break;
                case 13: procEnd(); break;

                case 14: procWinSearch(); break;
            }
        }


        private void procExit()
        {
            Close();
        }


        private void procSave()
        {
            if (_saveFileDialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(_saveFileDialog.FileName)) return;

            // The explicit overwrite question is asked only when running on Mono; Cancel aborts
            // the save.
            if (RuntimeChecker.IsRunningOnMono() && File.Exists(_saveFileDialog.FileName) &&
                MsgBox.Show(this, string.Format(Resources.stgCntrlOverwriteFileQuestion, _saveFileDialog.FileName), Resources.uiSave,
                    MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                return;
            }

            try
            {
                // Writes every fragment in arrStrRep to the file, not only the one on screen, and
                // any exception is reported through ErrorBox.
                DocBrowser.SaveArrReports(_saveFileDialog.FileName, DocBrowser.arrStrRep);
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
        }


        private void procPrint()
        {
            // DocBrowser.PrintWithPreview decides whether the report named by strRepName opens in
            // a preview or goes straight to printing.
            if (DocBrowser.PrintWithPreview)
                BeltatraPrint.preview(DocBrowser.strRepName, true);
            else
                BeltatraPrint.print(DocBrowser.strRepName, true);
        }


        private void procCaseFont()
        {
            _fontDialog.Font = listView.Font;
            // Only monospaced fonts are offered in the dialog.
            _fontDialog.FixedPitchOnly = true;

            if (_fontDialog.ShowDialog() == DialogResult.OK)
                listView.Font = _fontDialog.Font;
            // The column width is recomputed even when the dialog is cancelled.
            Viewer.listView.Columns[0].Width = SetColumnWidth(DocBrowser.MaximalString);
        }


        private void procPacketTable()
        {
            // Table and detail buttons are kept mutually exclusive before the text is re-rendered
            // in the new mode.
            toolBarBtnDetail.Checked = false;
            toolBarBtnTable.Checked = true;

            RefreshText();
            ChangeStateBtns();
        }


        private void procPacketDetail()
        {
            toolBarBtnTable.Checked = false;
            toolBarBtnDetail.Checked = true;

            RefreshText();
            ChangeStateBtns();
        }


        private void procBackDoc()
        {
            // NomerEl is zero-based; the bounds checks in ChangeStateBtns disable Back and Begin
            // on the first fragment, which keeps this index from going below zero.
            DocBrowser.NomerEl--;

            if (DocBrowser.arrStrRep.Count > 0)
                Viewer.ShowString((string[])DocBrowser.arrStrRep[DocBrowser.NomerEl]);

            ChangeStateBtns();
        }


        private void procNextDoc()
        {
            DocBrowser.NomerEl++;

            if (DocBrowser.arrStrRep.Count > 0)
                Viewer.ShowString((string[])DocBrowser.arrStrRep[DocBrowser.NomerEl]);

            ChangeStateBtns();
        }


        private void procEnd()
        {
            // On an empty list this sets NomerEl to -1 and shows nothing.
            DocBrowser.NomerEl = DocBrowser.arrStrRep.Count - 1;

            if (DocBrowser.arrStrRep.Count > 0)
                Viewer.ShowString((string[])DocBrowser.arrStrRep[DocBrowser.NomerEl]);

            ChangeStateBtns();
        }


        private void procBegin()
        {
            DocBrowser.NomerEl = 0;

            if (DocBrowser.arrStrRep.Count > 0)
                Viewer.ShowString((string[])DocBrowser.arrStrRep[DocBrowser.NomerEl]);

            ChangeStateBtns();
        }

        private void procWinSearch()
        {
            FindPanel = new FormSearchDialog();
            FindPanel.Activate();
            FindPanel.Show();
        }
        //=================================================================
        private void ChangeStateBtns()
        {

            // With Viewer set, the mode comes from the Table property; before that it is read from
            // the saved option.
            if (Viewer != null)
            {
                toolBarBtnTable.Checked = Table;
                toolBarBtnDetail.Checked = !toolBarBtnTable.Checked;
            }
            else
            {
                toolBarBtnTable.Checked =
                    (Convert.ToBoolean(BeltatraUsr.Options.Get("DocBrowser", "TableView", "false")));
                toolBarBtnDetail.Checked = !toolBarBtnTable.Checked;
            }

            // Printing needs the static PrintEnabled flag and a user role that is neither Test nor
            // TestBeltatra.
            toolBarBtnPrint.Enabled = PrintEnabled && (BeltatraUsr.Role != UserRole.Test) && (BeltatraUsr.Role != UserRole.TestBeltatra);

            atbNomerEl.Enabled = DocBrowser.arrCount > 1;
            // Shown one-based, so NomerEl 0 appears as "1".
            atbNomerEl.Text = (DocBrowser.NomerEl + 1).ToString();

            toolBarBtnTable.Enabled = toolBarBtnDetail.Enabled = DocBrowser.frg;

            toolBarBtnBack.Enabled = toolBarBtnNext.Enabled = toolBarBtnBegin.Enabled = toolBarBtnEnd.Enabled = (DocBrowser.arrCount > 1);

            // These two lines decide the final state: with arrCount 5 and NomerEl 4, Back and
            // Begin are enabled while Next and End are disabled.
            toolBarBtnBack.Enabled = toolBarBtnBegin.Enabled = !(DocBrowser.NomerEl == 0);
            toolBarBtnNext.Enabled = toolBarBtnEnd.Enabled = !(DocBrowser.NomerEl == DocBrowser.arrCount - 1);
        }

        //=================================================================
        internal static bool Table
        {
            // Both accessors go through Viewer, so they need Viewer to be non-null.
            get { return Viewer.toolBarBtnTable.Checked; }
            set { Viewer.toolBarBtnTable.Checked = value; }
        }

        private void atbNomerEl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                if (!(string.IsNullOrEmpty(atbNomerEl.Text)))
                {
                    int val = Convert.ToInt32(atbNomerEl.Text);

                    // The typed number is one-based and valid from 1 to arrCount; with arrCount 5,
                    // typing 3 shows arrStrRep[2].
                    if ((val > 0) && (val <= DocBrowser.arrCount))
                    {
                        DocBrowser.NomerEl = val - 1;
                        Viewer.ShowString((string[])DocBrowser.arrStrRep[DocBrowser.NomerEl]);
                        return;
                    }
                }
                // Any other value shows a message and puts the current one-based position back
                // into the box.
                MsgBox.Show(Resources.docFragmentNotExistsText, Resources.docFragmentChoiseCaption);
                atbNomerEl.Text = (DocBrowser.NomerEl + 1).ToString();
                return;
            }
            if (e.KeyCode == Keys.Escape) Close();

        }

        private void DocBrowserForm_FormClosed(object sender, FormClosedEventArgs e)
        {

            FindPanel?.Close();//check for null needed unless object is initialized at form_load
        }

        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Called by the virtual list for each row it needs, so items are built only for rows
            // the list asks for.
            e.Item = GetLVI(arrStr[e.ItemIndex]);

        }

        ListViewItem GetLVI(string str)
        {
            ListViewItem item = new ListViewItem(str);
            return item;
        }
    }
}
