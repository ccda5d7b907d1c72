/*
 * Edits a user name and full name for a given role, with the role shown read-only. In edit mode
 * the user name is fixed and the picker button is hidden. Otherwise the name can be typed or
 * picked from system users. OK closes the dialog only when the name is not blank. A check button
 * reports whether the typed name appears in GetUserForm.UsersList, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using obveza.Tools;
using obveza.Tools.UserTools;
using beltatra.Common.UI.Properties;
using beltatra.Common.UI.ExtendedControls;

namespace beltatra.Common.UI {
  public class UserDialog : GradientDialog {
    private GroupBox groupBox1;
    private Label label2;
    private TextBox tbFullName;
    private Label label1;
    private Label label3;
    private TextBox tbUserName;
    private TextBox tbRole;
    private Button btnUserSelect;
    private GradientButton btnChackName;
    private System.ComponentModel.IContainer components = null;
    public string UserName {
      get {
        return tbUserName.Text;
      }
      set {
        tbUserName.Text = value;
      }
    }
    public string FullName {
      get {
        return tbFullName.Text;
      }
      set {
        tbFullName.Text = value;
      }
    }
    /// <summary>
    /// When bEditMode is true, focus starts in the full-name box, since the user name cannot be
    /// changed.
    /// </summary>
    public UserDialog(UserRole role, bool bEditMode) {
      this.InitializeComponent();
      this.Caption = Resources.usrDlgFormCaption;

      if (bEditMode) {
        tbFullName.Select();
      }

      btnUserSelect.Visible = !bEditMode;
      tbUserName.ReadOnly = bEditMode;

      tbRole.Text = UserTools.GetUserRoleName(role);
      // The designer gives OK the result DialogResult.OK. Clearing it here keeps a click from
      // closing the dialog before btnOk_Click has checked the name.
      btnOk.DialogResult = DialogResult.None;
      btnOk.Click += btnOk_Click;
    }

    /// <summary>
    /// OK is refused while the user name is empty. The button itself closes nothing: under Mono a
    /// button's DialogResult closes the modal form before this handler runs.
    /// </summary>
    private void btnOk_Click(object sender, EventArgs e) {
      // Trim makes a name of only spaces count as empty.
      if (string.IsNullOrEmpty(tbUserName.Text.Trim())) {
        MsgBox.Show(Resources.usrDlgUsernameHint, Resources.usrDlgFormCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      } else {
        DialogResult = DialogResult.OK;
      }
    }

    private void btnUserSelect_Click(object sender, System.EventArgs e) {
      string strUser = GetUserForm.GetSystemUserUI();
      // A null or empty result from the picker keeps the name already typed.
      if (!string.IsNullOrEmpty(strUser)) {
        tbUserName.Text = strUser;
      }
    }


    private bool IsUserPresent(string strUser) {
      // The previous cursor is saved so that finally can restore it, whether the search returns
      // early or throws.
      Cursor curCur = Cursor;
      Cursor = Cursors.WaitCursor;
      try {
        List<string> users = GetUserForm.UsersList;
        if (users != null && users.Count > 0) {
          foreach (string user in users) {
            // The comparison ignores case, so "Admin" matches "admin". A null or empty list gives
            // false.
            if (string.Compare(strUser, user, true) == 0) {
              return true;
            }
          }
        }
        return false;
      } finally {
        Cursor = curCur;
      }
    }

    private void btnChackName_Click(object sender, EventArgs e) {
      string strUserName = tbUserName.Text;
      // An empty name gives no check and no message.
      if (!string.IsNullOrEmpty(strUserName)) {
        bool bIsUserPresent = IsUserPresent(strUserName);
        // The message is the formatted name followed by a found or not-found suffix, and the icon
        // matches that result.
        MsgBox.Show(
          string.Format(Resources.usrDlgUserName, strUserName) +
          (bIsUserPresent ? Resources.isChecked : Resources.notFound),
          Resources.usrDlgNameCheckingCaption,
          MessageBoxButtons.OK,
          bIsUserPresent ? MessageBoxIcon.Information : MessageBoxIcon.Warning
        );
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserDialog));
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.btnUserSelect = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.tbFullName = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.tbUserName = new System.Windows.Forms.TextBox();
      this.tbRole = new System.Windows.Forms.TextBox();
      this.btnChackName = new beltatra.Common.UI.ExtendedControls.GradientButton();
      this.panelTop.SuspendLayout();
      this.panelBottom.SuspendLayout();
      this.groupBox1.SuspendLayout();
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
      this.panelBottom.Controls.Add(this.btnChackName);
      this.panelBottom.Controls.SetChildIndex(this.btnChackName, 0);
      this.panelBottom.Controls.SetChildIndex(this.btnOk, 0);
      this.panelBottom.Controls.SetChildIndex(this.btnCancel, 0);
      // 
      // btnOk
      // 
      resources.ApplyResources(this.btnOk, "btnOk");
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      // 
      // btnClose
      // 
      resources.ApplyResources(this.btnClose, "btnClose");
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      // 
      // groupBox1
      // 
      resources.ApplyResources(this.groupBox1, "groupBox1");
      this.groupBox1.Controls.Add(this.btnUserSelect);
      this.groupBox1.Controls.Add(this.label2);
      this.groupBox1.Controls.Add(this.tbFullName);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.label3);
      this.groupBox1.Controls.Add(this.tbUserName);
      this.groupBox1.Controls.Add(this.tbRole);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.TabStop = false;
      // 
      // btnUserSelect
      // 
      resources.ApplyResources(this.btnUserSelect, "btnUserSelect");
      this.btnUserSelect.FlatAppearance.BorderSize = 0;
      this.btnUserSelect.Name = "btnUserSelect";
      this.btnUserSelect.UseVisualStyleBackColor = true;
      this.btnUserSelect.Click += new System.EventHandler(this.btnUserSelect_Click);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // tbFullName
      // 
      resources.ApplyResources(this.tbFullName, "tbFullName");
      this.tbFullName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbFullName.Name = "tbFullName";
      this.tbFullName.Tag = Resources.usrDlgUserFullName;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // tbUserName
      // 
      resources.ApplyResources(this.tbUserName, "tbUserName");
      this.tbUserName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbUserName.Name = "tbUserName";
      this.tbUserName.Tag = Resources.usrDlgUsernameHint;
      // 
      // tbRole
      // 
      resources.ApplyResources(this.tbRole, "tbRole");
      this.tbRole.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tbRole.Name = "tbRole";
      this.tbRole.ReadOnly = true;
      this.tbRole.Tag = Resources.usrDlgGrantRoleHint;
      // 
      // btnChackName
      // 
      resources.ApplyResources(this.btnChackName, "btnChackName");
      this.btnChackName.Name = "btnChackName";
      this.btnChackName.UseVisualStyleBackColor = true;
      this.btnChackName.Click += new System.EventHandler(this.btnChackName_Click);
      // 
      // UserDialog
      // 
      this.AcceptButtonVisible = true;
      resources.ApplyResources(this, "$this");
      this.AssignAcceptButton = true;
      this.AssignCancelButton = true;
      this.Caption = Resources.usrDlgFormCaption;
      this.Controls.Add(this.groupBox1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "UserDialog";
      this.TopMost = true;
      this.Controls.SetChildIndex(this.panelBottom, 0);
      this.Controls.SetChildIndex(this.panelTop, 0);
      this.Controls.SetChildIndex(this.groupBox1, 0);
      this.panelTop.ResumeLayout(false);
      this.panelBottom.ResumeLayout(false);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}
