/*
 * Shows a single-choice list of ED document types and returns the picked one in EsidType after the
 * form closes. In Send work mode the list holds only the types enabled in the input configuration;
 * in any other mode it holds all twelve. The form remembers its last row and bounds in user
 * options. Load restores them and Activated focuses the restored row; Closing saves the focused
 * row index, and Closed saves the bounds and turns the focused row's text back into a DocTypes
 * value. Enter or a double click closes with OK, and Escape closes with Cancel.
 */
using System;
using System.Windows.Forms;
using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Tools;
using beltatra.Usr;
using beltatra.Cfg.ConfigMappers;

namespace beltatra.Oper
{
    public class EsidChoiceForm : Form
    {
        internal ListView lvEsidList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Zero when the dialog was cancelled or the row text did not parse.
        /// </summary>
        internal DocTypes EsidType { get; private set; }

        /// <summary>
        /// Row to restore. It stays -1 until ApplyOptions reads it, which makes Activated skip the
        /// focus step when the list is empty.
        /// </summary>
        int m_nIndex;

        public EsidChoiceForm()
        {
            m_nIndex = -1;

            InitializeComponent();

            // Sizes the description column once before any rows are added; later resizes of the
            // list call the same handler.
            lvEsidList_Resize(this, null);

            if(beltatraCfg.BeltatraWorkMode == Cfg.EnumTypes.BeltatraWorkMode.Send)
            {
                CanBeAdded(beltatraCfg.Input.IsEd501Enabled, DocTypes.ED501);
                CanBeAdded(beltatraCfg.Input.IsEd503Enabled, DocTypes.ED503);
                CanBeAdded(beltatraCfg.Input.IsEd504Enabled, DocTypes.ED504);
                CanBeAdded(beltatraCfg.Input.IsEd506Enabled, DocTypes.ED506);
                CanBeAdded(beltatraCfg.Input.IsEd509Enabled, DocTypes.ED509);
                CanBeAdded(beltatraCfg.Input.IsEd512Enabled, DocTypes.ED512);
                CanBeAdded(beltatraCfg.Input.IsEd513Enabled, DocTypes.ED513);
                CanBeAdded(beltatraCfg.Input.IsEd514Enabled, DocTypes.ED514);
                CanBeAdded(beltatraCfg.Input.IsEd540Enabled, DocTypes.ED540);
                CanBeAdded(beltatraCfg.Input.IsEd542Enabled, DocTypes.ED542);
                CanBeAdded(beltatraCfg.Input.IsEd573Enabled, DocTypes.ED573);
                CanBeAdded(beltatraCfg.Input.IsEd599Enabled, DocTypes.ED599);
            }
            else
            {
                AddItemToList(DocTypes.ED501);
                AddItemToList(DocTypes.ED503);
                AddItemToList(DocTypes.ED504);
                AddItemToList(DocTypes.ED506);
                AddItemToList(DocTypes.ED509);
                AddItemToList(DocTypes.ED512);
                AddItemToList(DocTypes.ED513);
                AddItemToList(DocTypes.ED514);
                AddItemToList(DocTypes.ED540);
                AddItemToList(DocTypes.ED542);
                AddItemToList(DocTypes.ED573);
                AddItemToList(DocTypes.ED599);
            }
        }

        private void CanBeAdded(bool enabled, DocTypes docType)
        {
            if (enabled == true)
                AddItemToList(docType);
        }

        /// <summary>
        /// The first column holds the enum name, which GetEDType parses back on close, so the two
        /// must stay in step. The second column holds the readable description.
        /// </summary>
        private void AddItemToList(DocTypes docType)
        {
            string[] subItemsForTypePackages = { "", "" };
            subItemsForTypePackages[0] = Enum.GetName(typeof(DocTypes), docType);
            subItemsForTypePackages[1] = BaseDocType.GetDocumentDescription(docType);
            lvEsidList.Items.Add(new ListViewItem(subItemsForTypePackages));
        }

        private void lvEsidList_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                // Setting DialogResult on a modal form closes it, so Return and Escape end the
                // dialog directly.
                DialogResult = DialogResult.OK;
            }
            else if(e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                DialogResult = DialogResult.Cancel;
            }
        }

        private void lvEsidList_DoubleClick(object sender, EventArgs e)
        {
            // A double click is handled exactly like Return pressed on the list.
            lvEsidList_KeyDown(lvEsidList, new KeyEventArgs(Keys.Return));
        }

        private void EsidChoiceForm_Closed(object sender, EventArgs e)
        {
            StoreOptions();

            // FocusedItem is read here, not the selection. Activated focuses the restored row, so
            // OK without any click still has a row; an empty list has none and gives 0.
            if(DialogResult == DialogResult.OK)
                EsidType = GetEDType(lvEsidList.FocusedItem?.Text);
            else
            {
                // 0 is also what GetEDType returns on a parse failure, so a cancel and an
                // unparsable row give the same value.
                EsidType = 0;
            }
        }

        private void EsidChoiceForm_Load(object sender, EventArgs e)
        {
            ApplyOptions();
            
            if(RuntimeChecker.IsRunningOnMono())
                DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Сохранение в файле настроек
        /// </summary>
        private void StoreOptions()
        {
            // Bounds are saved only in the normal window state, so a minimized or maximized form
            // does not overwrite the last normal size.
            if(WindowState != FormWindowState.Minimized && WindowState != FormWindowState.Maximized)
                BeltatraUsr.Options.Set("beltatraChoice", "FormSize", UserOptions.MergeParamString(Left, Top, Width, Height));
        }

        /// <summary>
        /// Получение опций из файла настроек
        /// </summary>
        private void ApplyOptions()
        {
            if(lvEsidList.Items.Count == 0)
                return;

            string strIndex = BeltatraUsr.Options.Get("beltatraChoice", "IndexListView", "0");
            m_nIndex = Convert.ToInt16(strIndex);

            // A stored index past the end falls back to the first row; for example, a stored "5"
            // with three rows selects row 0.
            if(m_nIndex >= lvEsidList.Items.Count)
                m_nIndex = 0;

            lvEsidList.Items[m_nIndex].Selected = true;

            // The string holds Left, Top, Width, Height. A result that does not give four values
            // leaves the designer bounds unchanged.
            int[] size = UserOptions.ParseParamString(BeltatraUsr.Options.Get("beltatraChoice", "FormSize", "50, 50, 500, 400"));
            if(size.Length == 4)
            {
                SuspendLayout();
                Left = size[0];
                Top = size[1];
                Width = size[2];
                Height = size[3];
                ResumeLayout();
            }
        }

        private void EsidChoiceForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing runs before Closed, so the index is saved while the list still has its
            // focused row. An empty list saves nothing and keeps the previously stored index.
            if(lvEsidList.Items.Count > 0)
                BeltatraUsr.Options.Set("beltatraChoice", "IndexListView", lvEsidList.FocusedItem.Index.ToString());
        }

        private void EsidChoiceForm_Activated(object sender, EventArgs e)
        {
            if(m_nIndex != -1)
                lvEsidList.Items[m_nIndex].Focused = true;
        }
        private DocTypes GetEDType(string strType)
        {
            // Enum.Parse throws on null, empty or an unknown name; every such failure is caught
            // and mapped to 0.
            try    { return (DocTypes)Enum.Parse(typeof(DocTypes), strType); }
            catch 
            { 
                return 0;            
            }
        }

        private void lvEsidList_Resize(object sender, EventArgs e)
        {
            // Gives the description column what is left after the name column and an 8-pixel
            // margin; for example, a 400-wide list with a 100-wide first column gets 292.
            this.columnHeader2.Width = this.lvEsidList.Width - columnHeader1.Width - 8;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EsidChoiceForm));
            this.lvEsidList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lvEsidList
            // 
            this.lvEsidList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            resources.ApplyResources(this.lvEsidList, "lvEsidList");
            this.lvEsidList.FullRowSelect = true;
            this.lvEsidList.GridLines = true;
            this.lvEsidList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvEsidList.HideSelection = false;
            this.lvEsidList.MultiSelect = false;
            this.lvEsidList.Name = "lvEsidList";
            this.lvEsidList.UseCompatibleStateImageBehavior = false;
            this.lvEsidList.View = System.Windows.Forms.View.Details;
            this.lvEsidList.DoubleClick += new System.EventHandler(this.lvEsidList_DoubleClick);
            this.lvEsidList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvEsidList_KeyDown);
            this.lvEsidList.Resize += new System.EventHandler(this.lvEsidList_Resize);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // EsidChoiceForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvEsidList);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EsidChoiceForm";
            this.ShowInTaskbar = false;
            this.Activated += new System.EventHandler(this.EsidChoiceForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.EsidChoiceForm_Closing);
            this.Closed += new System.EventHandler(this.EsidChoiceForm_Closed);
            this.Load += new System.EventHandler(this.EsidChoiceForm_Load);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
