namespace beltatra.Oper
{
    partial class Ed512SenderForEd5xxForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ed512SenderForEd5xxForm));
            this.lbxSenders = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tslUis = new System.Windows.Forms.ToolStripLabel();
            this.tstbUis = new ToolStripSpringTextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tslSwiftBic = new System.Windows.Forms.ToolStripLabel();
            this.tstbSwiftBic = new ToolStripSpringTextBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbAdd = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbxSenders
            // 
            resources.ApplyResources(this.lbxSenders, "lbxSenders");
            this.lbxSenders.FormattingEnabled = true;
            this.lbxSenders.Name = "lbxSenders";
            this.lbxSenders.SelectedIndexChanged += new System.EventHandler(this.lbxSenders_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tslUis,
            this.tstbUis,
            this.toolStripSeparator1,
            this.tslSwiftBic,
            this.tstbSwiftBic,
            this.toolStripSeparator2,
            this.tsbAdd});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.SizeChanged += new System.EventHandler(this.toolStrip1_SizeChanged);
            // 
            // tslUis
            // 
            this.tslUis.Name = "tslUis";
            resources.ApplyResources(this.tslUis, "tslUis");
            // 
            // tstbUis
            // 
            resources.ApplyResources(this.tstbUis, "tstbUis");
            this.tstbUis.Name = "tstbUis";
            this.tstbUis.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tstbUis_KeyDown);
            this.tstbUis.TextChanged += new System.EventHandler(this.tstbUis_TextChanged);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // tslSwiftBic
            // 
            this.tslSwiftBic.Name = "tslSwiftBic";
            resources.ApplyResources(this.tslSwiftBic, "tslSwiftBic");
            // 
            // tstbSwiftBic
            // 
            resources.ApplyResources(this.tstbSwiftBic, "tstbSwiftBic");
            this.tstbSwiftBic.Name = "tstbSwiftBic";
            this.tstbSwiftBic.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tstbUis_KeyDown);
            this.tstbSwiftBic.TextChanged += new System.EventHandler(this.tstbSwiftBic_TextChanged);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // tsbAdd
            // 
            this.tsbAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbAdd, "tsbAdd");
            this.tsbAdd.Name = "tsbAdd";
            this.tsbAdd.Click += new System.EventHandler(this.tsbAdd_Click);
            // 
            // Ed512SenderForEd5xxForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.lbxSenders);
            this.Name = "Ed512SenderForEd5xxForm";
            this.ShowIcon = false;
            this.Deactivate += new System.EventHandler(this.ED512SenderED506Form_Deactivate);
            this.Load += new System.EventHandler(this.ED512SenderED506Form_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListBox lbxSenders;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripLabel tslUis;
        private System.Windows.Forms.ToolStripTextBox tstbUis;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel tslSwiftBic;
        private System.Windows.Forms.ToolStripTextBox tstbSwiftBic;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton tsbAdd;
    }
}
