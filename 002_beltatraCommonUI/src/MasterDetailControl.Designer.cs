using System;
using System.Windows.Forms;

namespace beltatra.Common.UI
{
	public class MasterDetailControl : UserControl
	{
		Timer timer;
		private System.ComponentModel.IContainer components = null;

		public MasterDetailControl()
		{
			InitializeComponent();
			CreateControls();
			this.CreateControl();
		}

		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					if( this.timer != null )
					{
						this.timer.Stop();
					}
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = 1500;
			this.timer.Tick += new EventHandler(this.timer_Tick);
			// 
			// MasterDetailControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.AutoScroll = true;
			this.Name = "MasterDetailControl";
			this.Size = new System.Drawing.Size(307, 207);
			this.ResumeLayout(false);
		}

		#endregion

		#region Control initialization
		private StgCtrl.StgControl stgCtrlMaster;
		private System.Windows.Forms.UserControl stgLastActive;

		private void CreateControls()
		{
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.SuspendLayout();
			this.MinimumSize = new System.Drawing.Size(200, 300);

			this.stgCtrlMaster = new StgCtrl.StgControl();
			this.stgCtrlMaster.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stgCtrlMaster.Location = new System.Drawing.Point(0, 0);
			this.stgCtrlMaster.Name = "stgCtrlMaster";
			this.stgCtrlMaster.Size = new System.Drawing.Size(200, 150);
			this.stgCtrlMaster.TabIndex = 1;
			this.stgCtrlMaster.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.MinimumSize = new System.Drawing.Size(200, 150);

			this.stgCtrlMaster.SelectedRecordsChanged += new EventHandler( this.procMasterChanged );
			this.stgCtrlMaster.Enter += new EventHandler( this.procEnter );
			this.stgCtrlMaster.PrintRecord += new StgCtrl.OnPrintHandler( this.procOnPrint );
			this.stgCtrlMaster.DeleteRecord += new StgCtrl.OnDeleteHandler( this.procOnDelete );
			this.stgCtrlMaster.BeforeDeleteRecord += new StgCtrl.OnBeforeDeleteHandler( this.procOnBeforeDeleteRecord );
			this.stgCtrlMaster.OnDataLoaded += new StgCtrl.StgControl.DataLoadedEventHandler( this.procOnDataLoaded );

			this.Controls.Add( this.stgCtrlMaster );
			this.Controls.SetChildIndex( this.stgCtrlMaster, 0 );
			this.ResumeLayout( true );
		}
		#endregion

		#region Public Properties
		public bool IsActive
		{
			get { return this.stgCtrlMaster.IsActive; }
			set { this.stgCtrlMaster.IsActive = value; }
		}

		public Stg.IStorageForGui MasterStorage
		{
			get { return this.stgCtrlMaster.Storage; }
			set { this.stgCtrlMaster.Storage = value; }
		}

		public string MasterKey
		{
			get {
				string[] keys = this.stgCtrlMaster.SelectedKeys;
				return ( keys == null || keys.Length == 0 ? null : keys[0] );
			}
			set { this.stgCtrlMaster.SelectedKeys = new string[] { value }; }
		}

		public string[] MasterKeys
		{
			get
			{
				string[] keys = this.stgCtrlMaster.SelectedKeys;
				return ( keys == null || keys.Length == 0 ? null : keys );
			}
			set { this.stgCtrlMaster.SelectedKeys = value; }
		}

		public bool MasterActive
		{
			get { return this.stgLastActive == this.stgCtrlMaster; }
		}

		public bool DelEnabled
		{
			get { return this.stgCtrlMaster.DelEnabled; }
			set { this.stgCtrlMaster.DelEnabled = value; }
		}

		public bool DelEnabledMaster
		{
			get { return this.stgCtrlMaster.DelEnabled; }
			set { this.stgCtrlMaster.DelEnabled = value; }
		}

		public bool ViewEnabled
		{
			get { return this.stgCtrlMaster.ViewEnabled; }
			set { this.stgCtrlMaster.ViewEnabled = value; }
		}

		public bool SaveEnabled
		{
			get { return this.stgCtrlMaster.SaveEnabled; }
			set { this.stgCtrlMaster.SaveEnabled = value; }
		}

		public bool PrintEnabled
		{
			get { return this.stgCtrlMaster.PrintEnabled; }
			set { this.stgCtrlMaster.PrintEnabled = value; }
		}

		public bool ToolBarVisible
		{
			get { return this.stgCtrlMaster.ToolBarVisible; }
			set { this.stgCtrlMaster.ToolBarVisible = value; }
		}

		public ContextMenuStrip ContextMenuMaster
		{
			get { return this.stgCtrlMaster.ContextMenuStrip; }
			set { this.stgCtrlMaster.ContextMenuStrip = value; }
		}

		public string OptionsSection { get; set; } = "Section";

		public string OptionsPrefix { get; set; } = "Prefix";
		#endregion

		#region Public Methods
		public void SetFilter( Stg.FilterAttributes filter )
		{
			this.stgCtrlMaster.SetFilter( filter );
		}

		public void RefreshList()
		{
			Stg.IStorageForGui stg = ( this.stgCtrlMaster != null ? this.stgCtrlMaster.Storage : null );
			if( stg != null )
			{
				stg.BeginUpdate();
				stg.EndUpdate();
			}
		}

		public void ShowDoc()
		{
			if( this.stgLastActive != null )
			{
				this.stgCtrlMaster.ShowDoc();
			}
		}

		public void SaveDoc( string FileName )
		{
			if( this.stgLastActive != null )
			{
				this.stgCtrlMaster.SavePrintingForm( FileName );
			}
		}

		public void PrintDoc()
		{
			if( this.stgLastActive != null )
			{
				this.stgCtrlMaster.PrintDoc();
			}
		}

		public void ApplyOptions()
		{
			this.stgCtrlMaster.ApplyOptionsControl( this.OptionsSection, this.OptionsPrefix + "Master" );
		}

		public void StoreOptions()
		{
			this.stgCtrlMaster.StoreOptionsControl( this.OptionsSection, this.OptionsPrefix + "Master" );
		}

		#endregion

		#region Events
		public event EventHandler SelectedRecordsChanged;
		public event StgCtrl.OnPrintHandler PrintRecord;

		public event StgCtrl.OnBeforeDeleteHandler BeforeDeleteRecordControl;

		public event EventHandler SelectedControlChanged;
		public event StgCtrl.StgControl.DataLoadedEventHandler OnDataLoaded;

		#endregion

		#region Event handling
		private void procMasterChanged( object sender, System.EventArgs e )
		{
			Cursor backupCursor = this.Cursor;
			this.Cursor = Cursors.WaitCursor;
			this.timer.Stop();
			this.procFireEvent( sender, e );
			this.Cursor = backupCursor;
		}

		private void timer_Tick( object sender, EventArgs e )
		{
			this.timer.Stop();
		}

		private void procFireEvent( object sender, System.EventArgs e )
		{
			if( this.SelectedRecordsChanged != null )
			{
				this.SelectedRecordsChanged.Invoke( sender, e );
			}
		}

		private void procEnter( object sender, EventArgs e )
		{
			this.stgLastActive = ( UserControl ) sender;
			if( this.SelectedControlChanged != null )
			{
				this.SelectedControlChanged( sender, e );
			}
		}

		private void procOnPrint( Stg.IStorageForGui stg, string key )
		{
			if( this.PrintRecord != null )
			{
				this.PrintRecord( stg, key );
			}
		}

		private bool procOnBeforeDeleteRecord( Stg.IStorageForGui stg, string key )
		{
			return ( this.BeforeDeleteRecordControl == null || this.BeforeDeleteRecordControl( stg, key ) );
		}

		public void procOnDelete( Stg.IStorageForGui stg, string key )
		{
			stg.Delete( key );
		}

		public void procOnDataLoaded( object sender )
		{
			this.OnDataLoaded?.Invoke( sender );
		}
		#endregion Event handling
	}
}
