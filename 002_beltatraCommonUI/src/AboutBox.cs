namespace beltatra.Common.UI
{
  using System;
  using System.IO;
  using System.ComponentModel;
  using System.Text;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Reflection;

  using obveza.Logs;
  using obveza.Tools;

  using Directories = beltatra.Cfg.Helpers.Directories;
  using ObvezaHash = beltatra.Cfg.HashMap;
  using beltatra.Common.UI.Properties;

  public class AboutBox : Form
  {
    private ExtendedControls.GradientPanel pnlButtons;
    private ExtendedControls.GradientButton btnClose;
    private ExtendedControls.GradientButton btnDetail;
    private ExtendedControls.GradientButton btnSave;
    private ListView lvModuleInfo;
    private ColumnHeader chFileName;
    private ColumnHeader chFileDate;
    private ColumnHeader chVersion;
    private ExtendedControls.TextPanel tpProduct;
    private ExtendedControls.TextPanel tpVersion;
    private ExtendedControls.TextPanel tpCopyright;
    private PictureBox pbCbr;
    private ExtendedControls.GradientPanel tpTitle;
    private Container components;

    /// <summary>
    /// Shared by every AboutBox in the process. An empty Position means no dialog has been closed
    /// yet.
    /// </summary>
    private static class AboutBoxState
    {
      public static Point Position { get; set; } = Point.Empty;
      public static bool Short { get; set; } = true;
    }

    protected AboutBox()
    {
      Cursor prevCursor = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;

      this.InitializeComponent();
      // The first dialog opens centred. Later ones reopen where the previous one was closed, as
      // saved by AboutBox_Closed.
      if (AboutBoxState.Position.IsEmpty)
      {
        this.StartPosition = FormStartPosition.CenterScreen;
      }
      else
      {
        this.Location = AboutBoxState.Position;
      }
      this.tpTitle.LikeCaptionBar = true;
      this.tpTitle.Icon = beltatraRes.TitleIcon;

      // Applies the remembered brief or full mode, which sets the button text, control visibility
      // and client height.
      RepositionControls();
      this.tpProduct.Text = Resources.aboutSoftwareNameOBVEZA; 
      this.tpCopyright.Text = Resources.aboutCopyright;
      DateTime dt = File.GetLastWriteTime(Application.ExecutablePath);
      this.tpVersion.Text = string.Format(Resources.aboutSoftwareVersion, Application.ProductVersion,
        dt.ToString("dd.MM.yyyy HH:mm"));

      CreateFileList();

      Cursor.Current = prevCursor;
    }

    /// <summary>
    /// Groups are added in a fixed order: Bin, Xsd, Xsd\ed, Xsd\iso20022, Xsd\iso20022\tslc, Hlp.
    /// Any exception stops the remaining groups and shows an error box, but rows already added stay
    /// in the list.
    /// </summary>
    private void CreateFileList()
    {
      this.lvModuleInfo.Items.Clear();
      string[] sl = null;
      try
      {
        ObvezaHash hl = ObvezaHash.LoadHashes();
        sl = hl.GetNames("Bin");
        AddFilesToList(Directories.Common.Bin, sl);

        sl = hl.GetNames("Xsd");
        AddFilesToList(Directories.Common.Xsd, sl);

        sl = hl.GetNames(@"Xsd\ed");
        AddFilesToList(Path.Combine(Directories.Common.Xsd, "ed"), sl);

        sl = hl.GetNames(@"Xsd\iso20022");
        AddFilesToList(Path.Combine(Directories.Common.Xsd, "iso20022"), sl);

        sl = hl.GetNames(@"Xsd\iso20022\tslc");
        AddFilesToList(Path.Combine(Directories.Common.Xsd, @"iso20022\tslc"), sl);

        sl = hl.GetNames("Hlp");
        AddFilesToList(Directories.Common.Hlp, sl);
      }
      catch (Exception ex)
      {
        ErrorBox.Show(ex, Resources.aboutReadingModulesList, true);
      }
    }

    private void AddFilesToList(string strPath, string[] FileNames)
    {
      // A null or empty name array adds no rows.
      if (FileNames != null && FileNames.Length > 0)
      {
        foreach (string fn in FileNames)
        {
          this.lvModuleInfo.Items.Add(new ListViewItem(getFileInfo(Path.Combine(strPath, fn))));
        }
      }
    }

    private string[] getFileInfo(string fileName)
    {
      string[] s = new string[3];
      bool haveFileInfo = false;
      try
      {
        s[0] = Path.GetFileName(fileName);
        s[1] = File.GetLastWriteTime(fileName).ToShortDateString();
        haveFileInfo = true;
        string[] parts = Assembly.Load(Path.GetFileNameWithoutExtension(fileName)).FullName.Split(",".ToCharArray());
        parts = parts[1].Split("=".ToCharArray());
        s[2] = parts[1];
      }
      catch (Exception ex)
      {
        if (!haveFileInfo)
        {
          ObvezaLog.Print(LogMsgTypes.Error, this.Text, ex.Message);
        }
      }
      return s;
    }


    private void RepositionControls()
    {
      // The button text names the mode that a click will switch to.
      this.btnDetail.Text = AboutBoxState.Short ? Resources.Full : Resources.Brief;
      this.btnSave.Visible = !AboutBoxState.Short;
      this.lvModuleInfo.Visible = !AboutBoxState.Short;
      // The client area is 300 pixels high in brief mode and 400 in full mode. The width is kept.
      this.ClientSize = new Size(ClientSize.Width, AboutBoxState.Short ? 300 : 400);
    }

    public static void Execute()
    {
      // The dialog is disposed once the modal loop returns.
      using (AboutBox abBox = new AboutBox())
        abBox.ShowDialog();
    }

    #region Event Handlers

    private void btnDetail_Click(object sender, EventArgs e)
    {
      AboutBoxState.Short = !AboutBoxState.Short;
      RepositionControls();
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
      SaveFileDialog sd = LocalizedSaveFileDialog.Create();
      sd.FileName = "beltatra.info";
      sd.CheckPathExists = true;
      sd.DefaultExt = "info";
      sd.Filter = "Info files (*.info)|*.info|All files (*.*)|*.*";
      sd.FilterIndex = 0;

      if (sd.ShowDialog(this) != DialogResult.OK)
      {
        sd.Dispose();
        return;
      }
      string sPath = sd.FileName;
      sd.Dispose();

      // Only on Mono does the code ask before overwriting an existing file. Choosing Cancel leaves
      // without writing anything.
      if (RuntimeChecker.IsRunningOnMono() == true)
        if (File.Exists(sPath) == true)
          if (MsgBox.Show(this, String.Format(Resources.stgCntrlOverwriteFileQuestion, sPath), Resources.uiSave, MessageBoxButtons.OKCancel)
              == DialogResult.Cancel)
            return;

      // Replaces any existing file and writes it in code page 1251.
      using (StreamWriter sw = new StreamWriter(sPath, false, Encoding.GetEncoding(1251)))
      {
        writeSysInfo(sw);
        // aboutModulesInfo acts as a format string, and the product name fills its {0}.
        sw.WriteLine("\r\n" + Resources.aboutModulesInfo + "\r\n", beltatraRes.Product);
        foreach (ListViewItem lvItem in lvModuleInfo.Items)
        {
          // Each row is written as three tab-separated columns. The version column is empty for
          // files that are not assemblies.
          sw.WriteLine("{0}\t{1}\t{2}", lvItem.SubItems[0].Text, lvItem.SubItems[1].Text, lvItem.SubItems[2].Text);
        }
        writeDiskInfo(sw);
      }
    }

    private void writeDiskInfo(StreamWriter sw)
    {
      sw.WriteLine("\r\nDisks: ");

      DriveInfo[] driveInfos = DriveInfo.GetDrives();
      // The drive count is written before the details of each drive.
      sw.WriteLine(driveInfos.Length);

      foreach (DriveInfo driveInfo in driveInfos)
      {
        sw.WriteLine("\r\nDrive {0} {1}; ", driveInfo.Name, driveInfo.DriveType);

        // Label, format and space are read only for ready drives, because these properties throw
        // on a drive that is not ready.
        if (driveInfo.IsReady)
        {
          sw.WriteLine("label: {0}; {1}", driveInfo.VolumeLabel, driveInfo.DriveFormat);
          sw.WriteLine("Avl space {0} bytes", driveInfo.AvailableFreeSpace);
          sw.WriteLine("Total avl space {0} bytes", driveInfo.TotalFreeSpace);
          sw.WriteLine("Total size {0} bytes ", driveInfo.TotalSize);
        }
      }
      sw.WriteLine(".");
    }
    
    private void AboutBox_Closed(object sender, EventArgs e)
    {
      // Remembered so the next AboutBox opens at this location.
      AboutBoxState.Position = this.Location;
    }

    #endregion
    private void writeSysInfo(StreamWriter sw)
    {
      // The WindowsSystemInformation object writes each section straight into sw, in the order
      // called below.
      ASystemInformation sysInfo = new WindowsSystemInformation(sw);
      sysInfo.GetCommonInfo();
      sysInfo.GetFrameworkInfo();
      sysInfo.GetSystemInfo();
      sysInfo.GetWoW64();
      sysInfo.GetMemoryStatus();
      sysInfo.GetProcessInfo();
    }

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
        typeof (AboutBox));
      this.pbCbr = new System.Windows.Forms.PictureBox();
      this.pnlButtons = new ExtendedControls.GradientPanel();
      this.btnClose = new ExtendedControls.GradientButton();
      this.btnDetail = new ExtendedControls.GradientButton();
      this.btnSave = new ExtendedControls.GradientButton();
      this.tpProduct = new ExtendedControls.TextPanel();
      this.tpVersion = new ExtendedControls.TextPanel();
      this.tpCopyright = new ExtendedControls.TextPanel();
      this.lvModuleInfo = new System.Windows.Forms.ListView();
      this.chFileName = new System.Windows.Forms.ColumnHeader();
      this.chFileDate = new System.Windows.Forms.ColumnHeader();
      this.chVersion = new System.Windows.Forms.ColumnHeader();
      this.tpTitle = new ExtendedControls.GradientPanel();
      ((System.ComponentModel.ISupportInitialize)(this.pbCbr)).BeginInit();
      this.pnlButtons.SuspendLayout();
      this.SuspendLayout();
      // 
      // pbCbr
      // 
      this.pbCbr.BackColor = System.Drawing.SystemColors.Control;
      resources.ApplyResources(this.pbCbr, "pbCbr");
      this.pbCbr.Name = "pbCbr";
      this.pbCbr.TabStop = false;
      // 
      // pnlButtons
      // 
      this.pnlButtons.Controls.Add(this.btnClose);
      this.pnlButtons.Controls.Add(this.btnDetail);
      this.pnlButtons.Controls.Add(this.btnSave);
      this.pnlButtons.Cursor = System.Windows.Forms.Cursors.Arrow;
      resources.ApplyResources(this.pnlButtons, "pnlButtons");
      this.pnlButtons.Icon = null;
      this.pnlButtons.LikeCaptionBar = false;
      this.pnlButtons.Name = "pnlButtons";
      this.pnlButtons.ShowLogo = false;
      this.pnlButtons.WrapText = false;
      // 
      // btnClose
      // 
      resources.ApplyResources(this.btnClose, "btnClose");
      this.btnClose.BackColor = System.Drawing.SystemColors.Control;
      this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnClose.Name = "btnClose";
      this.btnClose.UseVisualStyleBackColor = false;
      // 
      // btnDetail
      // 
      this.btnDetail.BackColor = System.Drawing.SystemColors.Control;
      resources.ApplyResources(this.btnDetail, "btnDetail");
      this.btnDetail.Name = "btnDetail";
      this.btnDetail.UseVisualStyleBackColor = false;
      this.btnDetail.Click += new System.EventHandler(this.btnDetail_Click);
      // 
      // btnSave
      // 
      this.btnSave.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.btnSave, "btnSave");
      this.btnSave.Name = "btnSave";
      this.btnSave.UseVisualStyleBackColor = false;
      this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // tpProduct
      // 
      resources.ApplyResources(this.tpProduct, "tpProduct");
      this.tpProduct.Name = "tpProduct";
      this.tpProduct.ShadowSize = 2;
      this.tpProduct.WrapText = false;
      // 
      // tpVersion
      // 
      resources.ApplyResources(this.tpVersion, "tpVersion");
      this.tpVersion.Name = "tpVersion";
      this.tpVersion.ShadowSize = 2;
      this.tpVersion.WrapText = false;
      // 
      // tpCopyright
      // 
      resources.ApplyResources(this.tpCopyright, "tpCopyright");
      this.tpCopyright.Name = "tpCopyright";
      this.tpCopyright.ShadowSize = 2;
      this.tpCopyright.WrapText = false;
      // 
      // lvModuleInfo
      // 
      resources.ApplyResources(this.lvModuleInfo, "lvModuleInfo");
      this.lvModuleInfo.BackColor = System.Drawing.SystemColors.Control;
      this.lvModuleInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.lvModuleInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chFileName,
            this.chFileDate,
            this.chVersion});
      this.lvModuleInfo.FullRowSelect = true;
      this.lvModuleInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.lvModuleInfo.HideSelection = false;
      this.lvModuleInfo.Name = "lvModuleInfo";
      this.lvModuleInfo.UseCompatibleStateImageBehavior = false;
      this.lvModuleInfo.View = System.Windows.Forms.View.Details;
      // 
      // chFileName
      // 
      resources.ApplyResources(this.chFileName, "chFileName");
      // 
      // chFileDate
      // 
      resources.ApplyResources(this.chFileDate, "chFileDate");
      // 
      // chVersion
      // 
      resources.ApplyResources(this.chVersion, "chVersion");
      // 
      // tpTitle
      // 
      this.tpTitle.Cursor = System.Windows.Forms.Cursors.Default;
      resources.ApplyResources(this.tpTitle, "tpTitle");
      this.tpTitle.Icon = ((System.Drawing.Icon)(resources.GetObject("tpTitle.Icon")));
      this.tpTitle.LikeCaptionBar = false;
      this.tpTitle.Name = "tpTitle";
      this.tpTitle.ShowLogo = true;
      this.tpTitle.WrapText = false;
      // 
      // AboutBox
      // 
      this.AcceptButton = this.btnClose;
      resources.ApplyResources(this, "$this");
      this.CancelButton = this.btnClose;
      this.ControlBox = false;
      this.Controls.Add(this.tpTitle);
      this.Controls.Add(this.pbCbr);
      this.Controls.Add(this.tpCopyright);
      this.Controls.Add(this.tpVersion);
      this.Controls.Add(this.tpProduct);
      this.Controls.Add(this.pnlButtons);
      this.Controls.Add(this.lvModuleInfo);
      this.KeyPreview = true;
      this.Name = "AboutBox";
      this.ShowInTaskbar = false;
      this.Closed += new System.EventHandler(this.AboutBox_Closed);
      ((System.ComponentModel.ISupportInitialize)(this.pbCbr)).EndInit();
      this.pnlButtons.ResumeLayout(false);
      this.ResumeLayout(false);

    }
  }
}
