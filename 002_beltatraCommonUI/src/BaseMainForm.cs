using System;
using System.Drawing;
using System.Windows.Forms;

namespace beltatra.Common.UI
{
	/// <summary>
	/// Base main window carrying the shared resource icon and font-based autoscaling.
	/// </summary>
	public class BaseMainForm : Form
	{
		private System.ComponentModel.IContainer components;

		public BaseMainForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Both overrides only forward to the base class, so subclasses can extend them.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged (e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                if (components != null)
                    components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseMainForm));
			this.SuspendLayout();
			// 
			// BaseMainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BaseMainForm";
			this.Text = "BaseMainForm";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
