/*
 * Shows one bold list row describing an UnlDoc and lets the user save the whole document, its KA
 * part or its ZK part to a file picked in a save dialog. The constructor builds the row first and
 * then runs UpdateUI, which enables each button from that row's markers. UpdateUI runs again
 * whenever the selection changes. Each save handler asks for a path, calls the matching UnlDoc
 * save method and then logs the file name and folder through PrintSummary. Any exception is shown
 * in ErrorBox.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using obveza.Ufebs;
using beltatra.Common.Tools;
using obveza.Tools;
using obveza.Logs;
using beltatra.Common.UI.Properties;
using beltatra.Common.UI.ExtendedControls;

namespace beltatra.Common.UI {
  public class UnlDocDialog : GradientDialog {
    /// <summary>
    /// Set once in the constructor. It supplies the list row and receives every save call.
    /// </summary>
    private UnlDoc unldoc;
    private System.ComponentModel.IContainer components = null;
    private GradientButton btnPure;
    private ListView listView;
    private GradientButton btnKA;
    private GradientButton btnZK;
    public UnlDocDialog(UnlDoc ud) {
      InitializeComponent();
      AssignCancelButton = true;
      AcceptButtonVisible = false;
      btnCancel.Text = Resources.btnClose;
      Caption = Resources.unlDocDialogCaption;

      unldoc = ud;
      // RefreshList must run before UpdateUI, because UpdateUI reads the selection and the
      // subitems of the row RefreshList adds.
      RefreshList();
      UpdateUI();
    }

    private void UpdateUI() {
      bool bKA = false;
      bool bZK = false;
      // MultiSelect is off, so at most one row is selected. Subitems 4 and 5 hold "*" or "" as set
      // by CreateListViewItem.
      if (listView.SelectedItems != null && listView.SelectedItems.Count == 1) {
        ListViewItem lvi = listView.SelectedItems[0];
        bKA = lvi.SubItems[4].Text != "";
        bZK = lvi.SubItems[5].Text != "";
      }
      btnKA.Enabled = bKA;
      btnZK.Enabled = bZK;

      // Saving the whole document needs a selected row and also needs unldoc.HasStream.
      btnPure.Enabled = listView.SelectedItems != null && listView.SelectedItems.Count > 0 && unldoc.HasStream;
    }

    private void RefreshList() {
      // Clearing first keeps the list at exactly one row, the document's own info.
      listView.Items.Clear();
      UnlDoc.UnlDocInfo udi = unldoc.DocInfo;
      ListViewItem lvi = CreateListViewItem(udi);
      Font boldFont = new Font(lvi.Font, FontStyle.Bold);
      lvi.Font = boldFont;
      listView.Items.Add(lvi);
    }

    private ListViewItem CreateListViewItem(UnlDoc.UnlDocInfo di) {
      // The array positions are the subitem indices UpdateUI reads: 4 is the KA marker and 5 is
      // the ZK marker. A length of 0 gives "", which leaves that button disabled. For example, a
      // KALength of 120 gives "*" and enables btnKA.
      return new ListViewItem(
        new string[] {
          di.strName,
          di.strNumber,
          di.strDate,
          di.strAuthor,
          (di.KALength == 0 ? "" : "*"),
          (di.ZKLength == 0 ? "" : "*"),
          null
        }
      );
    }
    private void listView_SelectedIndexChanged(object sender, EventArgs e) {
      UpdateUI();
    }
    private void btnPure_Click(object sender, EventArgs e) {
      try {
        SaveFileDialog sfd = LocalizedSaveFileDialog.Create();
        sfd.FileName = unldoc.Filename;
        if (sfd.ShowDialog() != DialogResult.OK) {
          return;
        }
        // An extra overwrite question is asked only under Mono. Cancelling it leaves the existing
        // file untouched and logs nothing.
        if (RuntimeChecker.IsRunningOnMono() &&
          System.IO.File.Exists(sfd.FileName) &&
          MsgBox.Show(this, string.Format(Resources.stgCntrlOverwriteFileQuestion, sfd.FileName),
          Resources.uiSave, MessageBoxButtons.OKCancel) == DialogResult.Cancel
          ) {
          return;
        }

        // The log line is written only after the save returns. A throwing save skips it and goes
        // to ErrorBox.
        unldoc.Save(sfd.FileName);
        PrintSummary(sfd.FileName);
      } catch (Exception ex) { ErrorBox.Show(ex, true); }
    }

    private void btnKA_Click(object sender, EventArgs e) {
      try {
        SaveFileDialog sfd = LocalizedSaveFileDialog.Create();
        sfd.FileName = unldoc.Filename;
        if (sfd.ShowDialog() != DialogResult.OK) {
          return;
        }
        if (RuntimeChecker.IsRunningOnMono() &&
          System.IO.File.Exists(sfd.FileName) &&
          MsgBox.Show(this, string.Format(Resources.stgCntrlOverwriteFileQuestion, sfd.FileName),
          Resources.uiSave, MessageBoxButtons.OKCancel) == DialogResult.Cancel
          ) {
          return;
        }

        unldoc.SaveKA(sfd.FileName);
        PrintSummary(sfd.FileName);
      } catch (Exception ex) { ErrorBox.Show(ex, true); }
    }

    private void btnZK_Click(object sender, EventArgs e) {
      try {
        if (listView.SelectedIndices.Count != 1) {
          return;
        }
        SaveFileDialog sfd = LocalizedSaveFileDialog.Create();
        int idx = listView.SelectedIndices[0];
        // Row 0 is the document itself. Any other row maps to item idx-1 of unldoc, and its
        // default name appends that item's number. For example, row 2 uses GetItemInfo(1) and the
        // name "<Filename>.<strNumber>".
        if (idx == 0) {
          sfd.FileName = unldoc.Filename;
          if (sfd.ShowDialog() != DialogResult.OK) {
            return;
          }
          unldoc.SaveZK(sfd.FileName);
        } else {
          idx--;
          UnlDoc.UnlDocInfo udi = unldoc.GetItemInfo(idx);
          sfd.FileName = unldoc.Filename + "." + udi.strNumber;
          if (sfd.ShowDialog() != DialogResult.OK) {
            return;
          }
          unldoc.SaveItemZK(sfd.FileName, idx);
        }
        PrintSummary(sfd.FileName);
      } catch (Exception ex) { ErrorBox.Show(ex, true); }
    }

    private void PrintSummary(string fullFilename) {
      // Splits the chosen path for the log message. For example, "C:\out\doc.xml" gives "doc.xml"
      // and "C:\out".
      string filename = System.IO.Path.GetFileName(fullFilename);
      string path = System.IO.Path.GetDirectoryName(fullFilename);
      ObvezaLog.Print(LogMsgTypes.Info, Resources.unlDocAction,
        string.Format(Resources.unlDocLogMessage, filename, path));
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnlDocDialog));
      this.listView = new System.Windows.Forms.ListView();
      this.btnPure = new beltatra.Common.UI.ExtendedControls.GradientButton();
      this.btnKA = new beltatra.Common.UI.ExtendedControls.GradientButton();
      this.btnZK = new beltatra.Common.UI.ExtendedControls.GradientButton();
      System.Windows.Forms.ColumnHeader columnHeaderEDNo = new System.Windows.Forms.ColumnHeader();
      System.Windows.Forms.ColumnHeader columnHeaderEDDate = new System.Windows.Forms.ColumnHeader();
      System.Windows.Forms.ColumnHeader columnHeaderType = new System.Windows.Forms.ColumnHeader();
      System.Windows.Forms.ColumnHeader columnHeaderEDAuthor = new System.Windows.Forms.ColumnHeader();
      System.Windows.Forms.ColumnHeader columnHeaderKA = new System.Windows.Forms.ColumnHeader();
      System.Windows.Forms.ColumnHeader columnHeaderZK = new System.Windows.Forms.ColumnHeader();
      this.panelTop.SuspendLayout();
      this.panelBottom.SuspendLayout();
      this.SuspendLayout();
      // 
      // panelTop
      // 
      resources.ApplyResources(this.panelTop, "panelTop");
      this.panelTop.Icon = ((System.Drawing.Icon)(resources.GetObject("panelTop.Icon")));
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
      // column headers
      // 
      resources.ApplyResources(columnHeaderEDNo, "columnHeaderEDNo");
      resources.ApplyResources(columnHeaderEDDate, "columnHeaderEDDate");
      resources.ApplyResources(columnHeaderType, "columnHeaderType");
      resources.ApplyResources(columnHeaderEDAuthor, "columnHeaderEDAuthor");
      resources.ApplyResources(columnHeaderKA, "columnHeaderKA");
      resources.ApplyResources(columnHeaderZK, "columnHeaderZK");
      // 
      // listView
      // 
      resources.ApplyResources(this.listView, "listView");
      this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        columnHeaderType,
        columnHeaderEDNo,
        columnHeaderEDDate,
        columnHeaderEDAuthor,
        columnHeaderKA,
        columnHeaderZK});
      this.listView.FullRowSelect = true;
      this.listView.GridLines = true;
      this.listView.HideSelection = false;
      this.listView.MultiSelect = false;
      this.listView.Name = "listView";
      this.listView.UseCompatibleStateImageBehavior = false;
      this.listView.View = System.Windows.Forms.View.Details;
      this.listView.SelectedIndexChanged += new System.EventHandler(this.listView_SelectedIndexChanged);
      // 
      // btnPure
      // 
      resources.ApplyResources(this.btnPure, "btnPure");
      this.btnPure.Name = "btnPure";
      this.btnPure.UseVisualStyleBackColor = true;
      this.btnPure.Click += new System.EventHandler(this.btnPure_Click);
      // 
      // btnKA
      // 
      resources.ApplyResources(this.btnKA, "btnKA");
      this.btnKA.Name = "btnKA";
      this.btnKA.UseVisualStyleBackColor = true;
      this.btnKA.Click += new System.EventHandler(this.btnKA_Click);
      // 
      // btnZK
      // 
      resources.ApplyResources(this.btnZK, "btnZK");
      this.btnZK.Name = "btnZK";
      this.btnZK.UseVisualStyleBackColor = true;
      this.btnZK.Click += new System.EventHandler(this.btnZK_Click);
      // 
      // UnlDocDialog
      // 
      this.AcceptButtonVisible = true;
      resources.ApplyResources(this, "$this");
      this.CancelButtonText = "Close";
      this.Caption = "Exporting EM";
      this.Controls.Add(this.listView);
      this.Controls.Add(this.btnPure);
      this.Controls.Add(this.btnKA);
      this.Controls.Add(this.btnZK);
      this.Name = "UnlDocDialog";
      this.ShowIcon = false;
      this.Controls.SetChildIndex(this.panelBottom, 0);
      this.Controls.SetChildIndex(this.panelTop, 0);
      this.Controls.SetChildIndex(this.btnZK, 0);
      this.Controls.SetChildIndex(this.btnKA, 0);
      this.Controls.SetChildIndex(this.btnPure, 0);
      this.Controls.SetChildIndex(this.listView, 0);
      this.panelTop.ResumeLayout(false);
      this.panelBottom.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
