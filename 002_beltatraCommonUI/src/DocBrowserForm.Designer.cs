using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AMS.TextBox;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    internal partial class DocBrowserForm : Form
    {
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocBrowserForm));
            this.toolBar = new System.Windows.Forms.ToolStrip();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.toolBarBtnExit = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBarBtnSave = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnPrint = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBarBtnFont = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnSep3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBarBtnTable = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnDetail = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnSep4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBarBtnBegin = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnBack = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnNext = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnEnd = new System.Windows.Forms.ToolStripButton();
            this.toolBarBtnSearch = new System.Windows.Forms.ToolStripButton();
            this.atbNomerEl = new AMS.TextBox.IntegerTextBox();
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.toolBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolBar
            // 
            this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBar.ImageList = this.imageList;
            this.toolBar.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolBarBtnExit,
            this.toolBarBtnSep1,
            this.toolBarBtnSave,
            this.toolBarBtnPrint,
            this.toolBarBtnSep2,
            this.toolBarBtnFont,
            this.toolBarBtnSep3,
            this.toolBarBtnTable,
            this.toolBarBtnDetail,
            this.toolBarBtnSep4,
            this.toolBarBtnBegin,
            this.toolBarBtnBack,
            this.toolBarBtnNext,
            this.toolBarBtnEnd,
            this.toolBarBtnSearch});
            resources.ApplyResources(this.toolBar, "toolBar");
            this.toolBar.Name = "toolBar";
            this.toolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolBar_ButtonClick);
            this.toolBar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DocBrowserForm_KeyDown);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            this.imageList.Images.SetKeyName(4, "");
            this.imageList.Images.SetKeyName(5, "");
            this.imageList.Images.SetKeyName(6, "");
            this.imageList.Images.SetKeyName(7, "");
            this.imageList.Images.SetKeyName(8, "");
            this.imageList.Images.SetKeyName(9, "");
            // 
            // toolBarBtnExit
            // 
            resources.ApplyResources(this.toolBarBtnExit, "toolBarBtnExit");
            this.toolBarBtnExit.Name = "toolBarBtnExit";
            // 
            // toolBarBtnSep1
            // 
            this.toolBarBtnSep1.Name = "toolBarBtnSep1";
            resources.ApplyResources(this.toolBarBtnSep1, "toolBarBtnSep1");
            // 
            // toolBarBtnSave
            // 
            resources.ApplyResources(this.toolBarBtnSave, "toolBarBtnSave");
            this.toolBarBtnSave.Name = "toolBarBtnSave";
            // 
            // toolBarBtnPrint
            // 
            this.toolBarBtnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolBarBtnPrint, "toolBarBtnPrint");
            this.toolBarBtnPrint.Name = "toolBarBtnPrint";
            // 
            // toolBarBtnSep2
            // 
            this.toolBarBtnSep2.Name = "toolBarBtnSep2";
            resources.ApplyResources(this.toolBarBtnSep2, "toolBarBtnSep2");
            // 
            // toolBarBtnFont
            // 
            resources.ApplyResources(this.toolBarBtnFont, "toolBarBtnFont");
            this.toolBarBtnFont.Name = "toolBarBtnFont";
            // 
            // toolBarBtnSep3
            // 
            this.toolBarBtnSep3.Name = "toolBarBtnSep3";
            resources.ApplyResources(this.toolBarBtnSep3, "toolBarBtnSep3");
            // 
            // toolBarBtnTable
            // 
            resources.ApplyResources(this.toolBarBtnTable, "toolBarBtnTable");
            this.toolBarBtnTable.Name = "toolBarBtnTable";
            // 
            // toolBarBtnDetail
            // 
            resources.ApplyResources(this.toolBarBtnDetail, "toolBarBtnDetail");
            this.toolBarBtnDetail.Name = "toolBarBtnDetail";
            // 
            // toolBarBtnSep4
            // 
            this.toolBarBtnSep4.Name = "toolBarBtnSep4";
            resources.ApplyResources(this.toolBarBtnSep4, "toolBarBtnSep4");
            // 
            // toolBarBtnBegin
            // 
            resources.ApplyResources(this.toolBarBtnBegin, "toolBarBtnBegin");
            this.toolBarBtnBegin.Name = "toolBarBtnBegin";
            // 
            // toolBarBtnBack
            // 
            resources.ApplyResources(this.toolBarBtnBack, "toolBarBtnBack");
            this.toolBarBtnBack.Name = "toolBarBtnBack";
            // 
            // toolBarBtnNext
            // 
            resources.ApplyResources(this.toolBarBtnNext, "toolBarBtnNext");
            this.toolBarBtnNext.Name = "toolBarBtnNext";
            // 
            // toolBarBtnEnd
            // 
            resources.ApplyResources(this.toolBarBtnEnd, "toolBarBtnEnd");
            this.toolBarBtnEnd.Name = "toolBarBtnEnd";
            // 
            // toolBarBtnSearch
            // 
            resources.ApplyResources(this.toolBarBtnSearch, "toolBarBtnSearch");
            this.toolBarBtnSearch.Name = "toolBarBtnSearch";
            // 
            // atbNomerEl
            // 
            this.atbNomerEl.AllowNegative = false;
            this.atbNomerEl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.atbNomerEl.DigitsInGroup = 0;
            this.atbNomerEl.Flags = 65536;
            resources.ApplyResources(this.atbNomerEl, "atbNomerEl");
            this.atbNomerEl.MaxDecimalPlaces = 0;
            this.atbNomerEl.MaxWholeDigits = 7;
            this.atbNomerEl.Name = "atbNomerEl";
            this.atbNomerEl.Prefix = "";
            this.atbNomerEl.RangeMax = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
            this.atbNomerEl.RangeMin = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.atbNomerEl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.atbNomerEl_KeyDown);
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            resources.ApplyResources(this.listView, "listView");
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView.HideSelection = false;
            this.listView.Name = "listView";
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.VirtualMode = true;
            this.listView.RetrieveVirtualItem += listView_RetrieveVirtualItem;
            this.listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DocBrowserForm_KeyDown);
            // 
            // DocBrowserForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.listView);
            this.Controls.Add(this.atbNomerEl);
            this.Controls.Add(this.toolBar);
            this.MinimizeBox = false;
            this.Name = "DocBrowserForm";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DocBrowserForm_Closing);
            this.Closed += new System.EventHandler(this.DocBrowser_Closed);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DocBrowserForm_FormClosed);
            this.Load += new System.EventHandler(this.DocBrowser_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DocBrowserForm_KeyDown);
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ToolStrip toolBar;
        private System.Windows.Forms.ToolStripButton toolBarBtnExit;
        private System.Windows.Forms.ToolStripButton toolBarBtnFont;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ToolStripButton toolBarBtnBack;
        private System.Windows.Forms.ToolStripButton toolBarBtnNext;
        internal System.Windows.Forms.ToolStripButton toolBarBtnTable;
        internal System.Windows.Forms.ToolStripButton toolBarBtnDetail;
        private System.Windows.Forms.ToolStripButton toolBarBtnBegin;
        private System.Windows.Forms.ToolStripButton toolBarBtnEnd;
        private IntegerTextBox atbNomerEl;
        private System.Windows.Forms.ToolStripSeparator toolBarBtnSep1;
        private System.Windows.Forms.ToolStripButton toolBarBtnSave;
        private System.Windows.Forms.ToolStripSeparator toolBarBtnSep2;
        private System.Windows.Forms.ToolStripSeparator toolBarBtnSep3;
        private System.Windows.Forms.ToolStripSeparator toolBarBtnSep4;
        internal System.Windows.Forms.ToolStripButton toolBarBtnPrint;


        public System.Windows.Forms.ListView listView;
        private ToolStripButton toolBarBtnSearch;
        ColumnHeader columnHeader1;

        #endregion
    }
}
