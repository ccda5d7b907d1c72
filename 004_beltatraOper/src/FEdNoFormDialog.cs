/*
 * Dialog that shows the current number of the InOutEd sequence and lets the user set a new one.
 * The constructor fills the read-only box from BeltatraSeq and narrows the numeric box to the
 * range EdNoRange gives for that sequence. On accept, a non-empty value is written back to the
 * sequence, logged together with the old and new number, and shown to the user, and the dialog
 * closes with OK. An empty value only brings up a message.
 */
using System;
using System.Windows.Forms;

using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Helpers;
using beltatra.Common.UI;
using beltatra.Oper.Properties;

using AMS.TextBox;
using obveza.Logs;

namespace beltatra.Oper
{
    public class FEdNoFormDialog : GradientDialog
    {
        private System.ComponentModel.IContainer components;

        private NumericTextBox tbNextNoCOS;
        private TextBox tbCurrNumCOS;
        private Label label3;
        private Label label4;

        protected const Int32 amsValid = 0x201;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FEdNoFormDialog));
            this.tbNextNoCOS = new AMS.TextBox.NumericTextBox();
            this.tbCurrNumCOS = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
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
            // tbNextNoCOS
            // 
            this.tbNextNoCOS.AllowNegative = true;
            resources.ApplyResources(this.tbNextNoCOS, "tbNextNoCOS");
            this.tbNextNoCOS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbNextNoCOS.DigitsInGroup = 0;
            this.tbNextNoCOS.Flags = 0;
            this.tbNextNoCOS.MaxDecimalPlaces = 0;
            this.tbNextNoCOS.MaxWholeDigits = 9;
            this.tbNextNoCOS.Name = "tbNextNoCOS";
            this.tbNextNoCOS.Prefix = "";
            this.tbNextNoCOS.RangeMax = new decimal(new int[] {
            999000000,
            0,
            0,
            0});
            this.tbNextNoCOS.RangeMin = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // tbCurrNumCOS
            // 
            resources.ApplyResources(this.tbCurrNumCOS, "tbCurrNumCOS");
            this.tbCurrNumCOS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbCurrNumCOS.Name = "tbCurrNumCOS";
            this.tbCurrNumCOS.ReadOnly = true;
            this.tbCurrNumCOS.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // FEdNoFormDialog
            // 
            this.AcceptButtonVisible = true;
            resources.ApplyResources(this, "$this");
            this.Caption = Resources.fedNoFormDialogCaption;
            this.Controls.Add(this.tbNextNoCOS);
            this.Controls.Add(this.tbCurrNumCOS);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Name = "FEdNoFormDialog";
            this.AcceptButtonClick += new System.EventHandler(this.btnOK_Click);
            this.Controls.SetChildIndex(this.panelBottom, 0);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.tbCurrNumCOS, 0);
            this.Controls.SetChildIndex(this.tbNextNoCOS, 0);
            this.panelTop.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region  Constructor

        public FEdNoFormDialog()
        {
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            CreateControls();

            tbCurrNumCOS.Text = BeltatraSeq.GetCurrentNo().ToString();
            tbCurrNumCOS.Text = BeltatraSeq.GetCurrentNo(Cfg.EnumTypes.SequenceType.InOutEd).ToString();
            // These bounds replace the 1 to 999000000 range set in the designer.
            tbNextNoCOS.RangeMin   = (decimal)EdNoRange.GetMin(Cfg.EnumTypes.SequenceType.InOutEd);
            tbNextNoCOS.RangeMax   = (decimal)EdNoRange.GetMax(Cfg.EnumTypes.SequenceType.InOutEd);
            tbNextNoCOS.ModifyFlags(amsValid, true);
        }

        private void CreateControls()
        {
            AssignCancelButton    = true;
            AcceptButtonText = Resources.operUpdate;
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            string mess = "";

            // The entered value is the new number. tbCurrNumCOS still shows the number read when
            // the dialog opened, so the message reports both old and new.
            string CurrNumCOS = tbNextNoCOS.Text;

            if(CurrNumCOS.Length != 0)
            {
                if(mess.Length != 0)
                    mess += "\r\n";
                
                BeltatraSeq.SetCurrentNo(Cfg.EnumTypes.SequenceType.InOutEd, Convert.ToInt64(CurrNumCOS));
                mess += String.Format(Resources.fedMessNumChanged, tbCurrNumCOS.Text, CurrNumCOS);
            }

            if(mess.Length > 0)
            {
                ObvezaLog.Print(LogMsgTypes.Info, Resources.fedMessNumChanging, mess);
                MsgBox.Show(mess);
                DialogResult = DialogResult.OK;
            }
            else
                MsgBox.Show(Resources.fedValidMessNumRequired);
        }

        #endregion

        /// <summary>
        /// Обработка нажатия Enter - результат как у клавиши Tab
        /// </summary>
        private void Number_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
            {
                SelectNextControl(ActiveControl, true, true, true, true);
                // Handled stays false, so the key is not marked as consumed after focus moves on.
                e.Handled = false;
            }
        }
    }
}
