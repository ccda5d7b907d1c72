using System;
using System.Windows.Forms;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
	public class GradientDialog : Form
	{
		protected beltatra.Common.UI.ExtendedControls.GradientPanel panelTop;
		protected beltatra.Common.UI.ExtendedControls.GradientPanel panelBottom;
		protected beltatra.Common.UI.ExtendedControls.GradientButton btnOk;
		protected Label btnClose;
		protected beltatra.Common.UI.ExtendedControls.GradientButton btnCancel;
		private ImageList imageListClose;
		private System.ComponentModel.IContainer components;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GradientDialog));
			this.imageListClose = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// imageListClose
			// 
			this.imageListClose.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListClose.ImageStream")));
			this.imageListClose.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListClose.Images.SetKeyName(0, "close_1.ico");
			this.imageListClose.Images.SetKeyName(1, "close_2.ico");
			this.imageListClose.Images.SetKeyName(2, "close_3.ico");
			// 
			// $this
			// 
			this.CausesValidation = false;
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GradientDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);

		}

		#region ShowDialog
		public GradientDialog()
		{

			InitializeComponent();

			CreateControls();

			if( pntLocation.IsEmpty )
			{
				StartPosition = FormStartPosition.CenterParent;
			}
			else
			{
				Location = new System.Drawing.Point(pntLocation.X, pntLocation.Y);
			}

			this.SizeChanged += new System.EventHandler(GradientDialog_SizeChanged);
		}

		private void GradientDialog_SizeChanged(object sender, EventArgs e)
		{
			this.btnClose.Location = new System.Drawing.Point(this.panelTop.ClientRectangle.Width - 24, 4);
			this.btnOk.Location = new System.Drawing.Point(this.panelBottom.ClientRectangle.Width - this.btnCancel.Width - this.btnOk.Width - 8, 4);
			this.btnCancel.Location = new System.Drawing.Point(this.panelBottom.ClientRectangle.Width - this.btnCancel.Width - 4, 4);
			this.btnCancel.BringToFront();
			this.btnOk.BringToFront();
			this.btnCancel.BringToFront();
			this.panelTop.SendToBack();
			this.panelBottom.SendToBack();
		}
		#region InitializeComponents 
		public void InitializeComponents( string caption )
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GradientDialog));
			resources.ApplyResources(this.panelTop, "panelTop");
			panelTop.Text = caption;
			resources.ApplyResources(this, "$this");
			this.panelTop.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#region CreateControls
		private void CreateControls()
		{
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop = new ExtendedControls.GradientPanel();
			this.panelTop.Location = new System.Drawing.Point( 0, 0 );
			this.panelTop.Size = new System.Drawing.Size( ClientRectangle.Width, 40 );
			this.panelTop.Dock = DockStyle.Top;
			this.panelTop.LikeCaptionBar = true;
			this.panelTop.TabIndex = 1;
			// 
			// panelBottom
			// 
			this.panelBottom = new ExtendedControls.GradientPanel();
			this.panelBottom.Location = new System.Drawing.Point( 0, ClientRectangle.Width - 40 );
			this.panelBottom.Size = new System.Drawing.Size( ClientRectangle.Width, 40 );
			this.panelBottom.Dock = DockStyle.Bottom;
			this.panelBottom.TabIndex = 100;
			Controls.Add( this.panelTop );
			Controls.Add( this.panelBottom );
			this.ResumeLayout();
			this.panelTop.SuspendLayout();

			// 
			// btnClose
			// 
			this.btnClose = new Label();
			this.btnClose.Size = new System.Drawing.Size( 20, 17 );
			this.btnClose.Location = new System.Drawing.Point( panelTop.ClientRectangle.Width - 24, 4 );
			this.btnClose.Text = "";
			this.btnClose.TabStop = false;
			this.btnClose.BackColor = System.Drawing.Color.Transparent;
			this.btnClose.Cursor = System.Windows.Forms.Cursors.Default;
			this.btnClose.Image = this.imageListClose.Images[0];
			this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.btnClose.MouseLeave += new System.EventHandler(this.btnClose_MouseLeave);
			this.btnClose.MouseMove += new System.Windows.Forms.MouseEventHandler(this.btnClose_MouseMove);
			this.btnClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnClose_MouseDown);
			this.panelTop.Controls.Add( this.btnClose );
			this.panelTop.ResumeLayout();
			this.panelBottom.SuspendLayout();

			this.btnOk = new ExtendedControls.GradientButton();
			this.btnOk.Location = new System.Drawing.Point( panelBottom.Width - 208, 4 );
			this.btnOk.Size = new System.Drawing.Size( 96, 32 );
			this.btnOk.Text = Resources.uiSave;
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.panelBottom.Controls.Add( this.btnOk );

			this.btnCancel = new ExtendedControls.GradientButton();
			this.btnCancel.Location = new System.Drawing.Point( panelBottom.Width - 104, 4 );
			this.btnCancel.Size = new System.Drawing.Size( 96, 32 );
			this.btnCancel.Text = Resources.uiCancel;
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.panelBottom.Controls.Add( this.btnCancel );
			this.panelBottom.ResumeLayout();
		}
		#endregion

		#region btnClose Events
		private void btnClose_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( this.imageListClose != null && this.imageListClose.Images.Count > 2 )
			{
				this.btnClose.Image = this.imageListClose.Images[2];
			}
		}

		private void btnClose_MouseLeave(object sender, EventArgs e)
		{
			if( this.imageListClose != null && this.imageListClose.Images.Count > 0 )
			{
				this.btnClose.Image = this.imageListClose.Images[0];
			}
		}

		private void btnClose_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( this.imageListClose != null && this.imageListClose.Images.Count > 1 )
			{
				this.btnClose.Image = this.imageListClose.Images[1];
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			this.btnCancel.PerformClick();
		}
		#endregion

		#region Public Properties
		[System.ComponentModel.Description( "Dialog caption" )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public string Caption
		{
			get { return this.panelTop.Text; }
			set { this.panelTop.Text = value; }
		}

		[System.ComponentModel.Description( "Icon in caption" )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public System.Drawing.Icon Icon
		{
			get { return this.panelTop.Icon; }
			set { this.panelTop.Icon = value; }
		}

		[System.ComponentModel.Description( "Assign OK button to dialog" )]
		[System.ComponentModel.Category( "Behavior" )]
		[System.ComponentModel.Browsable( true )]
		public bool AssignAcceptButton
		{
			get { return ( this.AcceptButton == this.btnOk ); }
			set
			{
				this.AcceptButton = ( value ? ( IButtonControl ) this.btnOk : null );
				this.btnOk.DialogResult = ( value ? DialogResult.OK : DialogResult.None );
			}
		}

		[System.ComponentModel.Description( "Assign cancel button to dialog" )]
		[System.ComponentModel.Category( "Behavior" )]
		[System.ComponentModel.Browsable( true )]
		public bool AssignCancelButton
		{
			get { return ( this.CancelButton == this.btnCancel ); }
			set
			{
				this.CancelButton = ( value ? ( IButtonControl ) this.btnCancel : null );
				this.btnCancel.DialogResult = ( value ? DialogResult.Cancel : DialogResult.None );
			}
		}

		[System.ComponentModel.Description( "Accept button text" )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public string AcceptButtonText
		{
			get { return this.btnOk.Text; }
			set { this.btnOk.Text = value; }
		}


		[System.ComponentModel.Description( "Accept button visible" )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public bool AcceptButtonVisible
		{
			get { return this.btnOk.Visible; }
			set { this.btnOk.Visible = value; }
		}

		[System.ComponentModel.Description( "Cancel button text" )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public string CancelButtonText
		{
			get { return this.btnCancel.Text; }
			set { this.btnCancel.Text = value; }
		}

		[System.ComponentModel.Description( "Enable Accept button" )]
		[System.ComponentModel.Category( "Appearance" )]
		[System.ComponentModel.Browsable( true )]
		public bool AcceptButtonEnabled
		{
			get { return this.btnOk.Enabled; }
			set
			{
				this.btnOk.Enabled = value;
			}
		}

		public bool CancelButtonFocused
		{
			get { return this.btnCancel.Focused; }
		}
		#endregion

		#region Events
		[System.ComponentModel.Description( "Accept button click" )]
		[System.ComponentModel.Category( "Action" )]
		[System.ComponentModel.Browsable( true )]
		public event EventHandler AcceptButtonClick
		{
			add { this.btnOk.Click += value; }
			remove { this.btnOk.Click -= value; }
		}

		[System.ComponentModel.Description( "Cancel button click" )]
		[System.ComponentModel.Category( "Action" )]
		[System.ComponentModel.Browsable( true )]
		public event EventHandler CancelButtonClick
		{
			add { this.btnCancel.Click += value; }
			remove { this.btnCancel.Click -= value; }
		}
		#endregion

		#region Panels
		protected beltatra.Common.UI.ExtendedControls.GradientPanel ButtonPanel
		{
			get { return this.panelBottom; }
		}

		protected beltatra.Common.UI.ExtendedControls.GradientPanel TopPanel
		{
			get { return this.panelTop; }
		}
		#endregion Panels

		private static System.Drawing.Point pntLocation = System.Drawing.Point.Empty;
		#endregion

	}
}
