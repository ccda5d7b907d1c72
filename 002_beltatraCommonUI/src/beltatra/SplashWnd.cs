/*
 * Shows a startup splash on the product background, with the product name, a three-part version
 * and a vertical list of startup stages. Callers call SetStages first, then pair EnterStage and
 * LeaveStage around each stage so its label turns bold and is coloured by outcome. Each StageLabel
 * owns one label on the form. The starting height of the list is static, shared by all labels and
 * chosen by language in Init.
 */
namespace beltatra
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Windows.Forms;

  using beltatra.Cfg.ConfigMappers;

  using beltatra.Common.UI.Properties;

  public class SplashWnd : Form
  {
    private string[] Stages;

    private readonly List<StageLabel> stageLabelList = new List<StageLabel>();
    private int Current;
    private Label versionLabel;
    private PictureBox pictureBox1;
    
    public SplashWnd()
    {
      this.InitializeComponent();
      // Sizes the form to the background image set in InitializeComponent.
      this.Size = this.BackgroundImage.Size;
      this.Init();
    }

    private void Init()
    {
      this.BackgroundImage = Resources.beltatraSplash;
      string[] versionArr = Application.ProductVersion.Split('.');
      this.versionLabel.Text = versionArr[0] + "." + versionArr[1] + "." + versionArr[2];
      this.versionLabel.Font = new Font("Segoe UI", 11f, FontStyle.Regular);
      this.prodcutName.Text = Resources.splashSoftwareName;
      // Russian places the stage list at y 110 and the version label 12 pixels from the right and
      // 55 from the bottom. Other languages use 85, 7 and 48.
      if (beltatraCfg.Language == "ru")
      {
        StageLabel.SetStartVerticalPosition(110);
        this.versionLabel.Location = new Point(this.Width - this.versionLabel.Width - 12, this.Height - 55);
      }
      else
      {
        StageLabel.SetStartVerticalPosition(85);
        this.versionLabel.Location = new Point(this.Width - this.versionLabel.Width - 7, this.Height - 48);
      }
    }

    /// <summary>
    /// The first call creates the labels. Later calls rename the existing labels and move them to
    /// the current start height, so a later array longer than the first would index past the list.
    /// </summary>
    public void SetStages(string[] strStages)
    {
      this.Stages = strStages;
      if (this.stageLabelList.Count > 0)
      {
        for (int i = 0; i < this.Stages.Length; i++)
        {
          this.stageLabelList[i].LabelOfStage.Text = this.Stages[i];
          this.stageLabelList[i].ChangeStartVerticalPosition();
        }
      }
      else
      {
        for (int i = 0; i < this.Stages.Length; i++)
        {
          this.stageLabelList.Add(new StageLabel(this, this.Stages[i], i));
        }
      }
    }

    public void EnterStage(int index)
    {
      // An index out of range is ignored, and Current keeps its previous stage.
      if (index >= 0 && index < this.Stages.Length)
      {
        this.Current = index;
        this.stageLabelList[this.Current].UpdateStageLabelColor(StageState.Active);
      }
    }

    /// <summary>
    /// Colours the stage last entered, which is stage 0 if EnterStage was never called.
    /// </summary>
    public void LeaveStage(StageState state)
    {
      this.stageLabelList[this.Current].UpdateStageLabelColor(state);
    }

    private System.ComponentModel.IContainer components = null;
    private Label prodcutName;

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
        typeof (SplashWnd));
      this.versionLabel = new System.Windows.Forms.Label();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.prodcutName = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // versionLabel
      // 
      resources.ApplyResources(this.versionLabel, "versionLabel");
      this.versionLabel.BackColor = System.Drawing.Color.Transparent;
      this.versionLabel.Name = "versionLabel";
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
      this.pictureBox1.BackgroundImage = global::beltatra.Common.UI.Properties.Resources.beltatraStar1;
      resources.ApplyResources(this.pictureBox1, "pictureBox1");
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.TabStop = false;
      // 
      // prodcutName
      // 
      resources.ApplyResources(this.prodcutName, "prodcutName");
      this.prodcutName.BackColor = System.Drawing.Color.Transparent;
      this.prodcutName.ForeColor = System.Drawing.Color.Black;
      this.prodcutName.Name = "prodcutName";
      // 
      // SplashWnd
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.BackgroundImage = beltatra.Common.UI.Properties.Resources.beltatraSplash;
      this.ControlBox = false;
      this.Controls.Add(this.prodcutName);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.versionLabel);
      this.ForeColor = System.Drawing.Color.Black;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SplashWnd";
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.TransparencyKey = System.Drawing.Color.Transparent;
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }

  public class StageLabel
  {
    /// <summary>
    /// Shared by all labels. It must be set before labels are created or moved to take effect.
    /// </summary>
    private static int StartVerticalPosition = 110;
    internal readonly Label LabelOfStage;
    private const int StartX = 20;
    private const int Distance = 20;
    private readonly int OrderNumber;
    public static void SetStartVerticalPosition(int position)
    {
      StartVerticalPosition = position;
    }

    private readonly Font stageLabelFont = new Font("Segoe UI", 11f, FontStyle.Regular);
    private readonly Font activeStageLabelFont = new Font("Segoe UI", 11f, FontStyle.Bold);

    public StageLabel(Form form, string stageName, int orderNumber)
    {
      this.OrderNumber = orderNumber;
      // y equals the start height plus 20 times the order number. For example, start 85 and order
      // 3 give y 145.
      this.LabelOfStage = new Label
      {
        AutoSize = true,
        Location = new Point(StageLabel.StartX, StartVerticalPosition + StageLabel.Distance * this.OrderNumber),
        Name = string.Format("stageLabel{0}", orderNumber),
        Text = stageName,
        Font = this.stageLabelFont,
        BackColor = Color.Transparent
      };
      form.Controls.Add(this.LabelOfStage);
    }

    public void UpdateStageLabelColor(StageState state)
    {
      // Every state uses the bold font, so a stage stays bold after it is left and only its colour
      // changes.
      this.LabelOfStage.Font = this.activeStageLabelFont;
      switch (state)
      {
        case StageState.Active:
          this.LabelOfStage.ForeColor = Color.Black;
          break;
        case StageState.Passed:
          this.LabelOfStage.ForeColor = Color.DarkGreen;
          break;
        case StageState.Skipped:
          this.LabelOfStage.ForeColor = Color.Gray;
          break;
        case StageState.Failed:
          this.LabelOfStage.ForeColor = Color.Red;
          break;
      }
      // Pumps messages so the colour change is painted before the caller continues.
      Application.DoEvents();
    }
    public void ChangeStartVerticalPosition()
    {
      this.LabelOfStage.Location = new Point(StageLabel.StartX, StartVerticalPosition + StageLabel.Distance * this.OrderNumber);
    }
  }
}
