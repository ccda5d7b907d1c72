/*
 * Dialog for renaming a file: the current name is shown read-only, and an editable copy starts
 * with the same text. On accept, a blank name keeps the dialog open with the field selected, an
 * unchanged name closes it with Cancel, and a different name closes it with OK. After OK the
 * caller reads the new name from GetFNameOut. Characters reported by Path.GetInvalidFileNameChars
 * cannot be typed, and the dialog width and height are kept in user options, read on Load and
 * written on Closed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using beltatra.Common.UI;
using beltatra.Usr;
using beltatra.Oper.Properties;

using obveza.Tools;

namespace beltatra.Oper
{
    public class FNameFormDialog : GradientDialog
    {
        private GroupBox groupBox1;
        private TextBox FNameIn;
        private GroupBox groupBox2;
        private TextBox FNameOut;

        private System.ComponentModel.IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FNameFormDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.FNameIn = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.FNameOut = new System.Windows.Forms.TextBox();
            this.panelTop.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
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
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.FNameIn);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // FNameIn
            // 
            resources.ApplyResources(this.FNameIn, "FNameIn");
            this.FNameIn.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FNameIn.Name = "FNameIn";
            this.FNameIn.ReadOnly = true;
            this.FNameIn.TabStop = false;
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.FNameOut);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // FNameOut
            // 
            resources.ApplyResources(this.FNameOut, "FNameOut");
            this.FNameOut.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FNameOut.Name = "FNameOut";
            this.FNameOut.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FNameOut_KeyPress);
            // 
            // FNameFormDialog
            // 
            this.AcceptButtonVisible = true;
            resources.ApplyResources(this, "$this");
            this.Caption = Resources.fnameChanging;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "FNameFormDialog";
            this.AcceptButtonClick += new System.EventHandler(this.btnOK_Click);
            this.Closed += new System.EventHandler(this.FNameForm_Closed);
            this.Load += new System.EventHandler(this.FNameForm_Load);
            this.Controls.SetChildIndex(this.panelBottom, 0);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.panelTop.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        public FNameFormDialog(string strFName):base()
        {
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            CreateControls();

            FormBorderStyle = FormBorderStyle.FixedSingle;
            FNameIn.Text = strFName;
            FNameOut.Text = strFName;

            if( RuntimeChecker.IsRunningOnMono())
            {
                FNameIn.Dock = FNameOut.Dock = DockStyle.Fill;
            }
        }

        private void CreateControls()
        {
            AssignCancelButton = true;
            AcceptButtonText = Resources.operUpdate;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (FNameOut.Text.Trim().Length == 0)
            {
                MsgBox.Show(Resources.fnameRequired);
                // Resetting the result to None keeps the form open so the name can be corrected.
                DialogResult = DialogResult.None;
                FNameOut.SelectAll();
                FNameOut.Focus();
                return;
            }
            else if(FNameOut.Text == FNameIn.Text)
                DialogResult = DialogResult.Cancel;
            else
                DialogResult = DialogResult.OK;
        }

# region EVENT HANDLERS

        private void FNameForm_Load(object sender, System.EventArgs e)
        {
            ApplyOptions();
        }

        /// <summary>
        /// Получение опций из файла настроек
        /// </summary>
        private void ApplyOptions()
        {
            // Stored as "Width, Height"; the default gives 408 by 208. A result other than two
            // values leaves the designer size unchanged.
            int[] size = UserOptions.ParseParamString(BeltatraUsr.Options.Get("Oper", "FNameFramePosition", "408, 208"));
            if(size.Length == 2)
            {
                Width  = size[0];
                Height = size[1];
            }
        }

        /// <summary>
        /// Сохранение в файле настроек
        /// </summary>
        private void FNameForm_Closed(object sender, System.EventArgs e)
        {
            StoreOptions();
        }

        private void StoreOptions()
        {
            BeltatraUsr.Options.Set("Oper", "FNameFramePosition", UserOptions.MergeParamString(Width, Height));
        }

        private void FNameOut_KeyPress(object sender, KeyPressEventArgs e)
        {
            object c;

            c = Path.GetInvalidFileNameChars();
            foreach (char i in (char[])c)
            {
                // Code 8 is Backspace, which is never blocked; any other typed character found in
                // the invalid list is swallowed.
                if (e.KeyChar != 8 && e.KeyChar == i)
                {
                    e.Handled = true;
                    return;
                }
            }
            e.Handled = false;
        }

#endregion

        public string GetFNameOut()
        {
            return FNameOut.Text;
        }
    }
}
