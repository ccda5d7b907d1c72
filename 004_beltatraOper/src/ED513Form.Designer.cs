using System.ComponentModel;
using System.Windows.Forms;
using AMS.TextBox;
using beltatra.Cfg.ConfigMappers;
using beltatra.Common.Tools;
using beltatra.Oper.Properties;


namespace beltatra.Oper
{
	partial class ED513Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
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
        private IntegerTextBox ActualReceiver;
        private ErrorProvider error;
        private GroupBox groupBox1;
        private Label label7;
        private Label label6;
        private ColumnHeader clmnTermSessionNum;
        private GroupBox groupBox2;
        private ErrorProvider warn;
        private IntegerTextBox UIS;
        private ComboBox cbSWIFTBICRcv;
        private ComboBox cbSWIFTBICSnd;


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ED513Form));
			this.Date = new System.Windows.Forms.Label();
			this.Number = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.labelListDoc = new System.Windows.Forms.Label();
			this.listDocs = new System.Windows.Forms.ListView();
			this.clmnTermSessionNum = new System.Windows.Forms.ColumnHeader();
			this.clmnDoc = new System.Windows.Forms.ColumnHeader();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonDel = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonAdd = new System.Windows.Forms.ToolStripButton();
			this.ActualReceiver = new AMS.TextBox.IntegerTextBox();
			this.error = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.cbSWIFTBICSnd = new System.Windows.Forms.ComboBox();
			this.UIS = new AMS.TextBox.IntegerTextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.cbSWIFTBICRcv = new System.Windows.Forms.ComboBox();
			this.warn = new System.Windows.Forms.ErrorProvider(this.components);
			this.panelTop.SuspendLayout();
			this.panelBottom.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.error)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.warn)).BeginInit();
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
			// Date
			//
			resources.ApplyResources(this.Date, "Date");
			this.Date.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Date.Name = "Date";
			//
			// Number
			//
			resources.ApplyResources(this.Number, "Number");
			this.Number.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Number.Name = "Number";
			//
			// label3
			//
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			//
			// label2
			//
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			//
			// label4
			//
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			//
			// labelListDoc
			//
			resources.ApplyResources(this.labelListDoc, "labelListDoc");
			this.labelListDoc.Name = "labelListDoc";
			//
			// listDocs
			//
			this.listDocs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmnTermSessionNum,
            this.clmnDoc});
			resources.ApplyResources(this.listDocs, "listDocs");
			this.listDocs.FullRowSelect = true;
			this.listDocs.GridLines = true;
			this.listDocs.HideSelection = false;
			this.listDocs.Name = "listDocs";
			this.listDocs.UseCompatibleStateImageBehavior = false;
			this.listDocs.View = System.Windows.Forms.View.Details;
			this.listDocs.SelectedIndexChanged += new System.EventHandler(this.listDocs_SelectedIndexChanged);
			this.listDocs.DoubleClick += new System.EventHandler(this.listDocs_DoubleClick);
			this.listDocs.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.listDocs_ColumnWidthChanged);
            //
			// clmnTermSessionNum
			//
			resources.ApplyResources(this.clmnTermSessionNum, "clmnTermSessionNum");
			//
			// clmnDoc
			//
			resources.ApplyResources(this.clmnDoc, "clmnDoc");
			//
			// toolStrip1
			//
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonDel,
            this.toolStripButtonAdd});
			this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
			//
			// toolStripButtonDel
			//
			this.toolStripButtonDel.Alignment = ToolStripItemAlignment.Right;
			resources.ApplyResources(this.toolStripButtonDel, "toolStripButtonDel");
			this.toolStripButtonDel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonDel.Name = "toolStripButtonDel";
			//
			// toolStripButtonAdd
			//
			this.toolStripButtonAdd.Alignment = ToolStripItemAlignment.Right;
			resources.ApplyResources(this.toolStripButtonAdd, "toolStripButtonAdd");
			this.toolStripButtonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonAdd.Name = "toolStripButtonAdd";
			//
			// ActualReceiver
			//
			this.ActualReceiver.AllowNegative = true;
			resources.ApplyResources(this.ActualReceiver, "ActualReceiver");
			this.ActualReceiver.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ActualReceiver.DigitsInGroup = 0;
			this.ActualReceiver.Flags = 0;
			this.ActualReceiver.MaxDecimalPlaces = 0;
			this.ActualReceiver.MaxWholeDigits = 10;
			this.ActualReceiver.Name = "ActualReceiver";
			this.ActualReceiver.Prefix = "";
			this.ActualReceiver.RangeMax = new decimal(new int[] {
            1410065407,
            2,
            0,
            0});
			this.ActualReceiver.RangeMin = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.ActualReceiver.TextChanged += new System.EventHandler(this.ActualReceiver_TextChanged);
			//
			// error
			//
			this.error.ContainerControl = this;
			//
			// groupBox1
			//
			this.groupBox1.Controls.Add(this.cbSWIFTBICSnd);
			this.groupBox1.Controls.Add(this.UIS);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.label3);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// cbSWIFTBICSnd
			//
			this.cbSWIFTBICSnd.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.cbSWIFTBICSnd.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cbSWIFTBICSnd.FormattingEnabled = true;
			resources.ApplyResources(this.cbSWIFTBICSnd, "cbSWIFTBICSnd");
			this.cbSWIFTBICSnd.Name = "cbSWIFTBICSnd";
			this.cbSWIFTBICSnd.Sorted = true;
			this.cbSWIFTBICSnd.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbSWIFTBICSnd_DrawItem);
			this.cbSWIFTBICSnd.TextChanged += new System.EventHandler(this.cbSWIFTBICSnd_TextChanged);
            this.cbSWIFTBICSnd.KeyPress += new KeyPressEventHandler(cbSWIFTBICSnd_KeyPress);
			// 
			// UIS
			//
			this.UIS.AllowNegative = true;
			resources.ApplyResources(this.UIS, "UIS");
			this.UIS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.UIS.DigitsInGroup = 0;
			this.UIS.Flags = 0;
			this.UIS.MaxDecimalPlaces = 0;
			this.UIS.MaxWholeDigits = 10;
			this.UIS.Name = "UIS";
			this.UIS.Prefix = "";
			this.UIS.RangeMax = new decimal(new int[] {
            1410065407,
            2,
            0,
            0});
			this.UIS.RangeMin = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.UIS.TextChanged += new System.EventHandler(this.UIS_TextChanged);
			// 
			// label6
			//
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// label7
			//
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// groupBox2
			//
			this.groupBox2.Controls.Add(this.cbSWIFTBICRcv);
			this.groupBox2.Controls.Add(this.ActualReceiver);
			this.groupBox2.Controls.Add(this.label7);
			this.groupBox2.Controls.Add(this.label4);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// cbSWIFTBICRcv
			//
			this.cbSWIFTBICRcv.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.cbSWIFTBICRcv.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cbSWIFTBICRcv.FormattingEnabled = true;
			resources.ApplyResources(this.cbSWIFTBICRcv, "cbSWIFTBICRcv");
			this.cbSWIFTBICRcv.Name = "cbSWIFTBICRcv";
			this.cbSWIFTBICRcv.Sorted = true;
			this.cbSWIFTBICRcv.TextChanged += new System.EventHandler(this.cbSWIFTBICRcv_TextChanged);
			this.cbSWIFTBICRcv.KeyPress += new KeyPressEventHandler(cbSWIFTBICRcv_KeyPress);
			//
			// warn
			// 
			this.warn.ContainerControl = this;
			resources.ApplyResources(this.warn, "warn");
			//
			// ED513Form
			//
			this.AcceptButtonVisible = true;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.Name = "ED513Form";
			this.ShowIcon = false;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.listDocs);
			this.Controls.Add(this.Date);
			this.Controls.Add(this.Number);
			this.Controls.Add(this.labelListDoc);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.SetChildIndex(this.panelBottom, 0);
			this.Controls.SetChildIndex(this.panelTop, 0);
			this.Controls.SetChildIndex(this.label2, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.labelListDoc, 0);
			this.Controls.SetChildIndex(this.Number, 0);
			this.Controls.SetChildIndex(this.Date, 0);
			this.Controls.SetChildIndex(this.listDocs, 0);
			this.Controls.SetChildIndex(this.toolStrip1, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.groupBox2, 0);
			this.Load += new System.EventHandler(ED513Form_Load);
			this.panelTop.ResumeLayout(false);
			this.panelBottom.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.error)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.warn)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
