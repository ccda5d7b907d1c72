/*
 * Composite control that lays out a check box, a caption label and a numeric up-down in a row and
 * exposes their state as properties. Checking the box enables the up-down, and typed minus and
 * comma characters are discarded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace beltatra.Common.UI
{
    [DefaultEvent("MarkChecked")]
    [DefaultProperty("NumericValue")]
    public class NumBox : UserControl
    {
        public NumBox()
        {
            InitializeComponent();
        }

        [Description("Наименование")]
        [Category("Appearance")]
        [Browsable(true)]
        public string Label
        {
            get
            {
                return this.label1.Text;
            }
            set
            {
                this.label1.Text = value;
            }
        }

        [Description("Минимум числового даипазона")]
        [Category("Appearance")]
        [Browsable(true)]
        public decimal Minimum
        {
            get
            {
                return this.numericUpDown.Minimum;
            }
            set
            {
                // NumericUpDown raises Value to a Minimum set above it, so the stored number can
                // change here.
                this.numericUpDown.Minimum = value;
            }
        }
        [Description("Максимум числового даипазона")]
        [Category("Appearance")]
        [Browsable(true)]
        public decimal Maximum
        {
            get
            {
                return this.numericUpDown.Maximum;
            }
            set
            {
                // Likewise a Maximum set below Value pulls Value down to it.
                this.numericUpDown.Maximum = value;
            }
        }
        [Description("Состояние галочки")]
        [Category("Appearance")]
        [Browsable(true)]
        public bool MarkChecked
        {
            get
            {
                return this.chBox.Checked;
            }
            set
            {
                this.chBox.Checked = value;
            }
        }
        [Description("Число")]
        [Category("Appearance")]
        [Browsable(true)]
        public decimal NumericValue
        {
            get
            {
                return this.numericUpDown.Value;
            }
            set
            {
                // NumericUpDown throws ArgumentOutOfRangeException for a value outside
                // Minimum..Maximum, so set the range first.
                this.numericUpDown.Value = value;
            }
        }

        void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only when Checked changes, so before the first toggle the up-down keeps the
            // enabled state it got at initialization.
            this.numericUpDown.Enabled = this.chBox.Checked;
        }
        void NumBox_Load(object sender, EventArgs e)
        {
            // Chains left edges with 2-pixel gaps, once at Load: check box Right 20 gives label
            // Left 22 and, with a 50-pixel label, up-down Left 74. Changing Label afterwards does
            // not move the up-down.
            this.label1.Left = this.chBox.Right + 2;
            this.numericUpDown.Left = this.label1.Left + this.label1.Width + 2;
        }

        private void numericUpDown_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only typed characters are filtered; the spin arrows still reach negative values when
            // Minimum is below zero.
            if (e.KeyChar == '-' || e.KeyChar == ',')
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumBox));
            this.chBox = new System.Windows.Forms.CheckBox();
            this.numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // chBox
            // 
            resources.ApplyResources(this.chBox, "chBox");
            this.chBox.Name = "chBox";
            this.chBox.UseVisualStyleBackColor = true;
            this.chBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // numericUpDown
            // 
            resources.ApplyResources(this.numericUpDown, "numericUpDown");
            this.numericUpDown.Name = "numericUpDown";
            this.numericUpDown.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numericUpDown_KeyPress);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // NumBox
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDown);
            this.Controls.Add(this.chBox);
            this.Name = "NumBox";
            this.Load += new System.EventHandler(this.NumBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox chBox;
        private System.Windows.Forms.NumericUpDown numericUpDown;
        private System.Windows.Forms.Label label1;
    }
}
