/*
 * Gives three static ways to raise an alert: a topmost message window that is not modal, a network
 * message sent to each listed recipient through NetMessageBufferSend, and a tray balloon. One tray
 * icon is created on first use and reused by every later call. Clicking it shows the balloon
 * again, and double-clicking opens a message window with the balloon's title and text. The network
 * path logs its outcome and never throws to its caller.
 */
namespace beltatra.Common.UI
{
  using System;
  using System.Windows.Forms;
  using System.Runtime.InteropServices;
  using System.Text;
  using obveza.Logs;
  using obveza.Tools;

  using beltatra.Common.UI.Properties;

  public class Alerter : GradientDialog
  {
    /// <summary>
    /// Return codes of NetMessageBufferSend that sendWinMsg handles.
    /// </summary>
    private const int
    NERR_success = 0,
    ERROR_ACCESS_DENIED = 5,
    ERROR_INVALID_PARAMETER = 87,
    ERROR_NOT_SUPPORTED = 50,
    NERR_NameNotFound = 2273,
    NERR_NetworkError = 2136;

    /// <summary>
    /// Names and text are passed as UTF-16 byte arrays. A null server name means the local
    /// computer.
    /// </summary>
    [DllImport("Netapi32.dll", EntryPoint = "NetMessageBufferSend")]
    private static extern int NetMessageBufferSend(
      byte[] servername,
      byte[] msgname,
      byte[] fromname,
      byte[] buf,
      int buflen);

    static Alerter alertForm;
    static NotifyIcon niAlert;

    public Alerter()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Each call creates a new window. The OK button is hidden, and the static field refers only to
    /// the latest window.
    /// </summary>
    public static void scrMsg(string subj, string text)
    {
      alertForm = new Alerter();
      alertForm.btnOk.Visible = false;
      alertForm.Caption = subj;
      alertForm.tbMsg.Text = text;
      alertForm.TopMost = true;
      alertForm.Show();
      alertForm.BringToFront();
    }

    public static void sendWinMsg(string subj, string text, string addresses)
    {
      try
      {
        // Semicolons, commas and spaces separate recipients. For example, "pc1; pc2,pc3" gives
        // pc1, pc2 and pc3.
        string[] recvs = addresses.Split(";, ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        string msg = subj + "\r\n" + text;
        int iResult;
        foreach (string s in recvs)
        {
          // The recipient name is null-terminated. The buffer length is in bytes, which is two per
          // UTF-16 char.
          iResult = NetMessageBufferSend(null, Encoding.Unicode.GetBytes(s.Trim() + "\0"), null, Encoding.Unicode.GetBytes(msg), msg.Length * 2);
          // Success is logged as info, and an unknown name is logged as a warning before the loop
          // continues. Access denied, invalid parameter, not supported and network error all
          // throw, which stops the remaining recipients and ends in the error log below. Any other
          // code is ignored.
          switch (iResult)
          {
            case NERR_success:
              ObvezaLog.Print(LogMsgTypes.Info, "GateInfo", String.Format(Resources.alerterAlertSent, s));
              break;
            case ERROR_ACCESS_DENIED:
              throw new ObvezaApplicationException("NetMessageBufferSend. The user does not have access to the requested information.");
            case ERROR_INVALID_PARAMETER:
              throw new ObvezaApplicationException("NetMessageBufferSend. The specified parameter is invalid.");
            case ERROR_NOT_SUPPORTED:
              throw new ObvezaApplicationException("NetMessageBufferSend. This network request is not supported.");
            case NERR_NameNotFound:
              ObvezaLog.Print(LogMsgTypes.Warning, "GateInfo", "NetMessageBufferSend. " + String.Format(Resources.userNameNotFoundException, s));
              break;
            case NERR_NetworkError:
              throw new ObvezaApplicationException("NetMessageBufferSend. A general failure occurred in the network hardware.");
          }
        }
      }
      catch (Exception ex)
      {
        ObvezaLog.Print(LogMsgTypes.Error, subj, String.Format(Resources.alerterWindowsAlert, ex.Message));
      }
    }

    public static void notifyIconMsg(string subj, string text, int timeOut)
    {
      // The icon and its click handlers are set up only once per process.
      if (niAlert == null)
      {
        niAlert = new NotifyIcon();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Alerter));
        niAlert.Icon = ((System.Drawing.Icon)(resources.GetObject("info")));
        niAlert.BalloonTipIcon = ToolTipIcon.Info;
        niAlert.MouseClick += new MouseEventHandler(niAlert_MouseClick);
        niAlert.MouseDoubleClick += new MouseEventHandler(niAlert_DoubleClick);
      }
      niAlert.Visible = true;
      niAlert.Text = subj;
      niAlert.BalloonTipText = text;
      niAlert.BalloonTipTitle = subj;
      // timeOut is the balloon display time in milliseconds.
      niAlert.ShowBalloonTip(timeOut);
    }
    
    public static void notifyIconDone()
    {
      if (niAlert != null)
        niAlert.Visible = false;
    }
  
    static void niAlert_MouseClick(object sender, MouseEventArgs e)
    {
      niAlert.ShowBalloonTip(2000);
    }

    /// <summary>
    /// Opens a message window that repeats the last balloon's title and text.
    /// </summary>
    static void niAlert_DoubleClick(object sender, EventArgs e)
    {
      scrMsg(niAlert.BalloonTipTitle, niAlert.BalloonTipText);
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
      // Wired to both the Close and Cancel buttons. It also hides the tray icon.
      if (niAlert != null)
        niAlert.Visible = false;
      Close();
    }

    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.TextBox tbMsg;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(
        typeof(Alerter));
      this.tbMsg = new System.Windows.Forms.TextBox();
      this.panelTop.SuspendLayout();
      this.panelBottom.SuspendLayout();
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
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
      resources.ApplyResources(this.btnOk, "btnOk");
      // 
      // btnClose
      // 
      resources.ApplyResources(this.btnClose, "btnClose");
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // tbMsg
      // 
      this.tbMsg.AcceptsReturn = true;
      resources.ApplyResources(this.tbMsg, "tbMsg");
      this.tbMsg.Name = "tbMsg";
      this.tbMsg.ReadOnly = true;
      // 
      // Alerter
      // 
      this.AcceptButtonVisible = true;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButtonText = Resources.searchCancelButtonText;
      this.Controls.Add(this.tbMsg);
      this.Name = "Alerter";
      this.Controls.SetChildIndex(this.panelBottom, 0);
      this.Controls.SetChildIndex(this.panelTop, 0);
      this.Controls.SetChildIndex(this.tbMsg, 0);
      this.panelTop.ResumeLayout(false);
      this.panelBottom.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
