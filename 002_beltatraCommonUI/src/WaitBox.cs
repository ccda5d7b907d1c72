/*
 * Runs one shared, modeless progress window through static methods. Show creates the window on
 * first use and resets its text and bar. Set and Step update it, and each does nothing while no
 * window exists. Close closes the window and drops it, so the next Show builds a new one. The last
 * window position is kept in Loc, so a new window opens where the previous one was.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using beltatra.Common.UI.ExtendedControls;

namespace beltatra.Common.UI {
	public class WaitBox : Form {
		private GradientPanel pnlButtons;
		private GradientButton btnClose;
		private Label lbWait;
		private ProgressBar pbWait;
    private GradientPanel tpTitle;
		private Container components = null;
    /// <summary>
    /// Point.Empty means no position has been recorded yet, and the window is then centred on
    /// screen.
    /// </summary>
    private static Point Loc = Point.Empty;
    private static WaitBox Wait = null;
		/// <summary>
		/// The constructor is protected, so windows come only from the static Show.
		/// </summary>
		protected WaitBox() {
			InitializeComponent();
      tpTitle.LikeCaptionBar = true;
      tpTitle.Icon = beltatraRes.TitleIcon;
      if (Loc.IsEmpty) {
        StartPosition = FormStartPosition.CenterScreen;
      } else {
        Location = Loc;
      }
    }
    public static void Show(string strText, int nSteps) {
      if (Wait == null) {
        Wait = new WaitBox();
      }
      Wait.lbWait.Text = strText;
      // Value is set to 0 so that a reused window starts with an empty bar. Passing nSteps 0
      // leaves no room to advance.
      Wait.pbWait.Value = 0;
      Wait.pbWait.Maximum = nSteps;
      Wait.pbWait.Step = 1;
      Wait.Show();
      Wait.Invalidate();
    }
    /// <summary>
    /// A box with text only: the progress bar stays empty.
    /// </summary>
    public static void Show(string strText) {
      Show(strText, 0);
    }
    public static void Set(string strText, int nPos) {
      if (Wait != null) {
        Wait.lbWait.Text = strText;
        // nPos must lie between the bar's Minimum and Maximum, or ProgressBar throws.
        Wait.pbWait.Value = nPos;
        Wait.Invalidate();
      }
    }
    public static void Step(string strText) {
      if (Wait != null) {
        Wait.lbWait.Text = strText;
        Wait.pbWait.PerformStep();
        Wait.Invalidate();
      }
    }
    public static void Step(int nPos) {
      if (Wait != null) {
        Wait.pbWait.Value = nPos;
        Wait.Invalidate();
      }
    }
    public static void Step() {
      if (Wait != null) {
        Wait.pbWait.PerformStep();
        Wait.Invalidate();
      }
    }
    public static void Close() {
      if (Wait != null) {
        ((Form)Wait).Close();
        // Clearing the field makes later Set and Step calls no-ops until Show runs again.
        Wait = null;
      }
    }
    protected override void OnLocationChanged(EventArgs e) {
      // Every move is stored, including the first placement, so the next window reuses it.
      Loc = this.Location;
      base.OnLocationChanged(e);
    }
    protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitBox));
      this.pnlButtons = new beltatra.Common.UI.ExtendedControls.GradientPanel();
      this.btnClose = new beltatra.Common.UI.ExtendedControls.GradientButton();
      this.lbWait = new System.Windows.Forms.Label();
      this.pbWait = new System.Windows.Forms.ProgressBar();
      this.tpTitle = new beltatra.Common.UI.ExtendedControls.GradientPanel();
      this.pnlButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnlButtons
      // 
      this.pnlButtons.Controls.Add(this.btnClose);
      this.pnlButtons.Cursor = System.Windows.Forms.Cursors.WaitCursor;
      resources.ApplyResources(this.pnlButtons, "pnlButtons");
      this.pnlButtons.Icon = null;
      this.pnlButtons.LikeCaptionBar = false;
      this.pnlButtons.Name = "pnlButtons";
      this.pnlButtons.ShowLogo = false;
      this.pnlButtons.UseWaitCursor = true;
      this.pnlButtons.WrapText = false;
      // 
      // btnClose
      // 
      resources.ApplyResources(this.btnClose, "btnClose");
      this.btnClose.BackColor = System.Drawing.SystemColors.Control;
      this.btnClose.Name = "btnClose";
      this.btnClose.UseVisualStyleBackColor = false;
      this.btnClose.UseWaitCursor = true;
      // 
      // lbWait
      // 
      resources.ApplyResources(this.lbWait, "lbWait");
      this.lbWait.Name = "lbWait";
      this.lbWait.UseWaitCursor = true;
      // 
      // pbWait
      // 
      resources.ApplyResources(this.pbWait, "pbWait");
      this.pbWait.Name = "pbWait";
      this.pbWait.UseWaitCursor = true;
      // 
      // tpTitle
      // 
      this.tpTitle.Cursor = System.Windows.Forms.Cursors.WaitCursor;
      resources.ApplyResources(this.tpTitle, "tpTitle");
      this.tpTitle.Icon = ((System.Drawing.Icon)(resources.GetObject("tpTitle.Icon")));
      this.tpTitle.LikeCaptionBar = false;
      this.tpTitle.Name = "tpTitle";
      this.tpTitle.ShowLogo = false;
      this.tpTitle.UseWaitCursor = true;
      this.tpTitle.WrapText = false;
      // 
      // WaitBox
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      resources.ApplyResources(this, "$this");
      this.ControlBox = false;
      this.Controls.Add(this.tpTitle);
      this.Controls.Add(this.pbWait);
      this.Controls.Add(this.lbWait);
      this.Controls.Add(this.pnlButtons);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "WaitBox";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.UseWaitCursor = true;
      this.pnlButtons.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
