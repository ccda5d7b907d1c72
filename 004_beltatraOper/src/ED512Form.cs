/*
 * Edits an ED512 document as a set of tabs, one for each ChangeCosDirDataInfo entry, each tab
 * holding an ED512ModPart bound to that entry. SetFields builds the tabs from the document's list,
 * and GetFields rebuilds that list from the tabs in tab order. Tab index and list index must
 * therefore stay equal: AddNewMod appends to both, and DeleteMod removes the same index from both.
 * CheckInput requires at least one tab and checks each in turn. In service-office mode a toolbar
 * button changes the document author and renumbers the document.
 */
using System;
using System.Windows.Forms;
using obveza.Tools;
using beltatra.Common.UI;
using beltatra.Cfg.ConfigMappers;
using ConfigMappers = beltatra.Cfg.ConfigMappers;
using beltatra.Cfg;
using beltatra.Cfg.EnumTypes;
using ufebs = cos.Ufebs;
namespace beltatra.Oper
{
	/// <summary>
	/// Форма редактирования ED512 (обновление специализированных справочников)
	/// </summary>
	public class ED512Form : BaseEsidForm
	{
		private System.ComponentModel.IContainer components;
		private TabControl tabMods;
		private TabPage pageModTemplate;
		private ImageList imageList1;
		private ToolStrip toolStripMods;
		private ToolStripLabel toolStripButton5;
		private ToolStripDropDownButton toolStripDropDownButton1;
		private ToolStripMenuItem miModNewAdding;
		private ToolStripMenuItem miModNewDeleting;
		private ToolStripButton miModDel;
		private ED512ModPart eD512ModPart1;
		private ErrorProvider error;
		private Panel panel1;
		private ToolStripButton tsbSetClientServiceOffice;
		private ToolStripLabel tslNameClientSO;
		private ToolStripSeparator tssClientSO;
        private ToolStripSeparator toolStripSeparator1;

		protected ED512Form()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Конструктор для создания формы для нового пакета ИД
		/// </summary>
		/// <param name="esid">Пакет ИД</param>
		public ED512Form(obveza.Ufebs.Esid esid):this()
		{
			Initial(esid);

			// The three author toolbar items are shown, with the label naming the current
			// EDAuthor, only in service-office work mode; otherwise they stay hidden.
			if (ConfigMappers.beltatraCfg.IsServiceOfficeWorkMode())
			{
				tssClientSO.Visible = tslNameClientSO.Visible = tsbSetClientServiceOffice.Visible = true;
				tslNameClientSO.Text = string.Format(Properties.Resources.toClentSoFromSK, Document.EDAuthor);
			}
			else
			{
				tslNameClientSO.Visible = tssClientSO.Visible = tsbSetClientServiceOffice.Visible = false;
			}
		}

		#region Create Esid
		/// <summary>
		/// Создать новую экземпляр пакета ИД
		/// </summary>
		protected override void CreateEsid()
		{
			ed = new ufebs.ED512();
		}
        #endregion

        #region SetFields
        protected override void SetFields()
		{
            // Clearing also removes the designer's pageModTemplate, so only tabs for real entries
            // remain.
            tabMods.TabPages.Clear();
            foreach (ufebs.ChangeCosDirDataInfo o in ((ufebs.ED512)ed).ChangeCOSDirDataInfo)
            {
                // Entries are passed non-null here, so AddNewMod shows them without appending them
                // to the list a second time.
                AddNewMod(o, o.DictionUpdateMode);
            }
            UpdateUI();
        }
		#endregion 
		#region GetFields
		protected override void GetFields()
		{
            ufebs.ED512 ed512 = (ufebs.ED512)ed;
            // The list is rebuilt in tab order, and each tab's Controls[0] is the ED512ModPart
            // that AddNewMod put there.
            ed512.ChangeCOSDirDataInfo.Clear();
            foreach (TabPage tp in tabMods.TabPages)
            {
                ED512ModPart md =  (ED512ModPart)tp.Controls[0];
                ed512.ChangeCOSDirDataInfo.Add(md.ChangeCOSDirDataInfo);
            }
		}
        #endregion
        #region Check
        protected override bool CheckInput()
        {
            bool res = true;
            if (tabMods.TabPages.Count == 0)
            {
                error.SetError(toolStripMods, Properties.Resources.ed512errTabModsNeeded);
                res=false;
            }
            else
            {
                foreach(TabPage tpm in tabMods.TabPages)
                {
                    // res is overwritten on each pass; the loop stops at the first failing tab and
                    // selects it, so the result is true only when every tab passes.
                    res = ((ED512ModPart)tpm.Controls[0]).CheckInput(); 
                    if(!res)
                    {
                        tabMods.SelectedTab = tpm;
                        break;
                    }                    
                }
            }

            return res;
        }
		#endregion 

		private void AddNewMod(ufebs.ChangeCosDirDataInfo di,string mode)
		{
            // A null entry means the user asked for a new one: it is created with the given mode
            // and appended to the document list, keeping list and tab indexes equal.
            if(di==null)
            {
                di = new ufebs.ChangeCosDirDataInfo(){DictionUpdateMode = mode};
                ((ufebs.ED512)ed).ChangeCOSDirDataInfo.Add(di);
            }
            
            // Mode "1" gets the adding caption; any other mode gets the deleting caption.
            TabPage tp = new TabPage(di.DictionUpdateMode=="1" ? Properties.Resources.ed512Add:Properties.Resources.ed512Del);
            ED512ModPart md = new ED512ModPart(di);
            tabMods.SuspendLayout();
            tp.Controls.Add(md);
            md.Dock = DockStyle.Fill;
            tabMods.TabPages.Add(tp);
            tabMods.SelectedTab = tp;
            tabMods.ResumeLayout(true);
            UpdateUI();          
		}

        private void DeleteMod()
        {
            if (tabMods.SelectedTab == null)
                return;
            if (MsgBox.Show(string.Format(Properties.Resources.ed512ModificationDeletingQuestion, tabMods.SelectedTab.Text),
                                Properties.Resources.ed512ModificationDeletingCaption,
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.No)
                return;

            int curpage = tabMods.SelectedIndex;
            // A neighbour is selected before removal: deleting index 2 selects 1, while deleting
            // index 0 keeps 0, which then shows the former tab 1.
            tabMods.SelectedIndex = curpage > 0 ? curpage - 1 : 0;
            // The same index is removed from the document list so the tabs and entries stay
            // aligned.
            tabMods.TabPages.RemoveAt(curpage);
            ((ufebs.ED512)ed).ChangeCOSDirDataInfo.RemoveAt(curpage);
			UpdateUI();
        }

		private void toolStripMenuItem2_Click(object sender, EventArgs e)
		{//добавление или удаление документов
			// Both menu items share this handler: miModNewAdding gives mode "1", and
			// miModNewDeleting gives "2".
			AddNewMod(null,sender.Equals(miModNewAdding) ? "1" : "2");
		}

		private void miModDel_Click(object sender,EventArgs e)
		{
			DeleteMod();
		}

		private void UpdateUI()
		{
			miModDel.Visible = tabMods.TabPages.Count > 0;
		}

		private void toolStripMods_ItemClicked(object sender,ToolStripItemClickedEventArgs e)
		{
			// Any toolbar click clears the error mark that CheckInput sets when there are no tabs.
			error.SetError(toolStripMods,"");
		}

		private void tsbSetClientServiceOffice_Click(object sender, EventArgs e)
		{
			var oldAuthor = Document.EDAuthor;
			using var f = new SetEDAuthor(Document.EDAuthor);

			if (f.ShowDialog() == DialogResult.OK)
			{
				// Renumbering happens only when the author really changes (ordinal compare). EDNo
				// comes from the new author's ED sequence, then the old author's counter steps
				// back by one, e.g. 15 to 14. If the same author is chosen, EDNo is kept.
				if (!oldAuthor.Equals(f.ChangeAuthor, StringComparison.Ordinal))
				{
					Document.EDNo = BeltatraSeq.GetCurrentNoWithShift(SequenceType.BELTATRA_ED, f.ChangeAuthor).ToString();

					// Освобождаем счетчик
					BeltatraSeq.SetCurrentNo(SequenceType.BELTATRA_ED, oldAuthor, BeltatraSeq.GetCurrentNo(SequenceType.BELTATRA_ED, oldAuthor) - 1);
				}

				// The author and label are written on every OK, even when the author is unchanged.
				Document.EDAuthor = f.ChangeAuthor;
				tslNameClientSO.Text = string.Format(Properties.Resources.toClentSoFromSK, Document.EDAuthor);
			}
		}

		/// <summary>
		/// Очистка ресурсов.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components owns imageList1 and the error provider, which were created with it in
			// InitializeComponent.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Код, автоматически созданный конструктором форм Windows

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		protected void InitializeComponent()
		{
		    this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ED512Form));
			this.tabMods = new System.Windows.Forms.TabControl();
			this.pageModTemplate = new System.Windows.Forms.TabPage();
			this.eD512ModPart1 = new ED512ModPart();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.toolStripMods = new System.Windows.Forms.ToolStrip();
			this.toolStripButton5 = new System.Windows.Forms.ToolStripLabel();
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.miModNewAdding = new System.Windows.Forms.ToolStripMenuItem();
			this.miModNewDeleting = new System.Windows.Forms.ToolStripMenuItem();
			this.miModDel = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsbSetClientServiceOffice = new System.Windows.Forms.ToolStripButton();
			this.tssClientSO = new System.Windows.Forms.ToolStripSeparator();
			this.tslNameClientSO = new System.Windows.Forms.ToolStripLabel();
			this.error = new System.Windows.Forms.ErrorProvider(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelTop.SuspendLayout();
			this.panelBottom.SuspendLayout();
			this.tabMods.SuspendLayout();
			this.pageModTemplate.SuspendLayout();
			this.toolStripMods.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.error)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			resources.ApplyResources(this.panelTop, "panelTop");
			// 
			// panelBottom
			// 
			resources.ApplyResources(this.panelBottom, "panelBottom");
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			// 
			// tabMods
			// 
			this.tabMods.Controls.Add(this.pageModTemplate);
			resources.ApplyResources(this.tabMods, "tabMods");
			this.tabMods.ImageList = this.imageList1;
			this.tabMods.Name = "tabMods";
			this.tabMods.SelectedIndex = 0;
			this.tabMods.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
			// 
			// pageModTemplate
			// 
			this.pageModTemplate.Controls.Add(this.eD512ModPart1);
			resources.ApplyResources(this.pageModTemplate, "pageModTemplate");
			this.pageModTemplate.Name = "pageModTemplate";
			this.pageModTemplate.Text = beltatra.Oper.Properties.Resources.ed512Add;
			this.pageModTemplate.UseVisualStyleBackColor = true;
			// 
			// eD512ModPart1
			// 
			resources.ApplyResources(this.eD512ModPart1, "eD512ModPart1");
			this.eD512ModPart1.BackColor = System.Drawing.SystemColors.Window;
			this.eD512ModPart1.Name = "eD512ModPart1";
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "plus.ico");
			// 
			// toolStripMods
			// 
			this.toolStripMods.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.toolStripMods, "toolStripMods");
			this.toolStripMods.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStripMods.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStripMods.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton5,
            this.toolStripDropDownButton1,
            this.miModDel,
            this.toolStripSeparator1,
            this.tsbSetClientServiceOffice,
            this.tssClientSO,
            this.tslNameClientSO});
			this.toolStripMods.Name = "toolStripMods";
			this.toolStripMods.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.toolStripMods.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripMods_ItemClicked);
			// 
			// toolStripButton5
			// 
			this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.toolStripButton5, "toolStripButton5");
			this.toolStripButton5.Name = "toolStripButton5";
			// 
			// toolStripDropDownButton1
			// 
			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miModNewAdding,
            this.miModNewDeleting});
			resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			// 
			// miModNewAdding
			// 
			this.miModNewAdding.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.miModNewAdding.Name = "miModNewAdding";
			resources.ApplyResources(this.miModNewAdding, "miModNewAdding");
			this.miModNewAdding.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
			// 
			// miModNewDeleting
			// 
			this.miModNewDeleting.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.miModNewDeleting.Name = "miModNewDeleting";
			resources.ApplyResources(this.miModNewDeleting, "miModNewDeleting");
			this.miModNewDeleting.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
			// 
			// miModDel
			// 
			this.miModDel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.miModDel, "miModDel");
			this.miModDel.Name = "miModDel";
			this.miModDel.Text = beltatra.Oper.Properties.Resources.ed512Del;
			this.miModDel.Click += new System.EventHandler(this.miModDel_Click);
			// 
			// toolStripSeparator1
			// 
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// tsbSetClientServiceOffice
			// 
			this.tsbSetClientServiceOffice.Image = global::beltatra.Oper.Properties.Resources.doc;
			this.tsbSetClientServiceOffice.Name = "tsbSetClientServiceOffice";
			resources.ApplyResources(this.tsbSetClientServiceOffice, "tsbSetClientServiceOffice");
			this.tsbSetClientServiceOffice.Click += new System.EventHandler(this.tsbSetClientServiceOffice_Click);
			// 
			// tssClientSO
			// 
			this.tssClientSO.Name = "tssClientSO";
			resources.ApplyResources(this.tssClientSO, "tssClientSO");
			// 
			// tslNameClientSO
			// 
			this.tslNameClientSO.Name = "tslNameClientSO";
			resources.ApplyResources(this.tslNameClientSO, "tslNameClientSO");
			// 
			// error
			// 
			this.error.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.error.ContainerControl = this;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.toolStripMods);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// ED512Form
			// 
			this.AcceptButtonVisible = true;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.tabMods);
			this.Controls.Add(this.panel1);
			this.Name = "ED512Form";
			this.Controls.SetChildIndex(this.panelBottom, 0);
			this.Controls.SetChildIndex(this.panelTop, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.Controls.SetChildIndex(this.tabMods, 0);
			this.panelTop.ResumeLayout(false);
			this.panelBottom.ResumeLayout(false);
			this.tabMods.ResumeLayout(false);
			this.pageModTemplate.ResumeLayout(false);
			this.toolStripMods.ResumeLayout(false);
			this.toolStripMods.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.error)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
