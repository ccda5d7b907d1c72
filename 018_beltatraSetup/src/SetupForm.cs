/*
 * A Windows Forms setup wizard that installs into a chosen folder, can create three local machine
 * groups and give them folder permissions, and then runs the installed program once. The
 * constructor runs a prerequisite check unless /NP or /np is on the command line. The Load handler
 * stops without admin rights and pre-fills the folder from an earlier installation. Next passes
 * the folder to WindowInstaller.Run, then calls CreateUserGroups before SetAccessRights, because
 * the access rules name those groups. AddMsg collects progress and errors in a read-only log box,
 * and SetState puts the form into a finished or failed state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace _beltatraSetup
{
	public class SetupForm : Form
	{
		/// <summary>
		/// Set from the text box only when Next is clicked; SetAccessRights reads it, so it has a
		/// value only after that point.
		/// </summary>
		private string _targetDir;
		private Button buttonCancel;
		private Label label1;
		private Button buttonDir;
		private TextBox tbTargetDir;
		private Button buttonNext;
		private CheckBox cbCreateGroups;
		private TextBox tbMsg;

		/// <summary>
		/// Assigned once, at the end of the constructor, after the prerequisite check has already
		/// had the chance to call SetState.
		/// </summary>
		private WindowInstaller Installer { get; }

		private IContainer components = null;

		public SetupForm()
		{
			this.InitializeComponent();
			this.Icon = Properties.Resources.beltatraStar;
			this.tbTargetDir.Text = @"c:\beltatra";
			// Only the exact spellings /NP and /np skip the check; /Np does not. A non-empty
			// message or an exception from Prerequisites.Check puts the form into the error state,
			// but construction still finishes.
			if (!new List<string>(Environment.GetCommandLineArgs()).Contains("/NP") &&
				!new List<string>(Environment.GetCommandLineArgs()).Contains("/np"))
				try
                {
					string text = Prerequisites.Check();
					if (!string.IsNullOrEmpty(text))
					{
						this.SetState(text, true);
					}
				}
				catch (Exception ex)
				{
					this.SetState(ex.Message, true);
				}
			this.Installer = new WindowInstaller(this);
		}

		internal void SetInstallerCulture(string cultureName)
		{
			this.Installer.CultureName = cultureName;
		}

		/// <summary>
		/// Cancel is always re-enabled, while Next and the folder controls are turned off, so after
		/// this the user can only close. The chained flags all carry false. bErr picks the caption:
		/// index 1 (escape text) on error, index 0 (close text) otherwise.
		/// </summary>
		internal void SetState(string message, bool bErr)
		{
			this.buttonCancel.Enabled = true;
			Button button = this.buttonCancel;
			string [] str = {Properties.Resources.beltatraSetupBtnCancelClose, Properties.Resources.beltatraSetupBtnCancelEscape};
			button.Text = str[bErr ? 1 : 0];
			Label label = this.label1;
			TextBox textBox = this.tbTargetDir;
			Button button2 = this.buttonDir;
			bool flag2 = false;
			this.buttonNext.Enabled = flag2;
			bool flag3 = flag2;
			button2.Visible = flag3;
			bool r = flag3;
			textBox.Visible = r;
			label.Visible = r;
			this.AddMsg(message);
		}

		private void buttonDir_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.Description = Properties.Resources.beltatraSetupChooseTargetDir;
			// On cancel the previously entered folder stays unchanged.
			if (folderBrowserDialog.ShowDialog() == DialogResult.Cancel)
			{
				return;
			}
			this.tbTargetDir.Text = folderBrowserDialog.SelectedPath;
		}

		/// <summary>
		/// Next is disabled first, so Enter, which KeyDown turns into PerformClick, cannot start a
		/// second run. An exception from any step stops the steps after it, and its message goes to
		/// SetState as an error.
		/// </summary>
		private void buttonNext_Click(object sender, EventArgs e)
		{
			try
			{
				this.buttonNext.Enabled = false;
				this._targetDir = this.tbTargetDir.Text;
				this.Installer.Run(this._targetDir);
				if (this.cbCreateGroups.Checked)
				{
					this.AddMsg(Properties.Resources.beltatraCreatingGroups);
					this.CreateUserGroups();
					this.AddMsg(Properties.Resources.beltatraSetRights);
					this.SetAccessRights();
				}
				this.AddMsg(Properties.Resources.beltatraInitializing);
				// A timeout of -1 makes ShellExec wait with no limit until beltatra.exe exits, so the
				// wizard stays blocked while it initializes. The current culture name is passed as
				// its argument.
				this.ShellExec(Path.Combine(this._targetDir, "Bin", "beltatra.exe"), Thread.CurrentThread.CurrentCulture.ToString(),
					-1);
				this.SetState(Properties.Resources.beltatraSetupLogInstallingFinished, false);
				// On success Next is hidden, so only closing remains.
				this.buttonNext.Visible = false;
				this.buttonCancel.Text = Properties.Resources.beltatraSetupBtnCancelClose;
			}
			catch (Exception ex)
			{
				this.SetState(ex.Message, true);
			}
		}

		/// <summary>
		/// Opens a Machine context on the computer named by BeltatraGroups.Domain with null
		/// credentials. Each group's failure is handled inside AddGroupToDomain, so a failed group
		/// does not stop the others.
		/// </summary>
		private void CreateUserGroups()
		{
			using var principalContext = new PrincipalContext(ContextType.Machine, BeltatraGroups.Domain, null, null);
			this.AddGroupToDomain(principalContext, BeltatraGroups.Admins, Properties.Resources.adminGroup);
			this.AddGroupToDomain(principalContext, BeltatraGroups.AIBs, Properties.Resources.melnemexGroup);
			this.AddGroupToDomain(principalContext, BeltatraGroups.Opers, Properties.Resources.operGroup);
		}

		/// <summary>
		/// Strips everything up to the first backslash, so "PC1\beltatraAdmins" becomes
		/// "beltatraAdmins". All groups in the context are listed and compared case-insensitively
		/// through ToLower. A match logs "already exists" and returns without changes. Otherwise
		/// the group is saved with that short name as both Name and SamAccountName. Errors are
		/// shown and logged but not rethrown, so buttonNext_Click goes on to SetAccessRights.
		/// </summary>
		private void AddGroupToDomain(PrincipalContext ctx, string groupname, string descr)
		{
			try
			{
				int num = groupname.IndexOf('\\');
				string text = (num >= 0) ? groupname.Substring(num + 1) : groupname;
				using (GroupPrincipal qbeMachine = new GroupPrincipal(ctx))
                {
					using PrincipalSearcher principalSearcher = new PrincipalSearcher(qbeMachine);
					using PrincipalSearchResult<Principal> principalSearchResult = principalSearcher.FindAll();
					foreach (Principal principal in principalSearchResult)
					{
						if (principal.Name.ToLower() == text.ToLower())
						{
							this.AddMsg(Properties.Resources.groupAlreadyExists + groupname);
							return;
						}
					}
				}
				using (GroupPrincipal groupPrincipal = new GroupPrincipal(ctx))
				{
					groupPrincipal.Name = text;
					groupPrincipal.SamAccountName = text;
					groupPrincipal.Description = descr;
					groupPrincipal.Save();
					this.AddMsg(Properties.Resources.groupCreated + groupname);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
				this.AddMsg(ex.ToString());
			}
		}

		/// <summary>
		/// Group names are machine-qualified as Domain\name, where Domain is
		/// Environment.MachineName read when the type is first used.
		/// </summary>
		public static class BeltatraGroups
		{
			public static string Admins
			{
				get
				{
					return Domain + "\\beltatraAdmins";
				}
			}

			public static string AIBs
			{
				get
				{
					return Domain + "\\beltatraAIBs";
				}
			}

			public static string Opers
			{
				get
				{
					return Domain + "\\beltatraOpers";
				}
			}

			public static string Domain { get; private set; } = System.Environment.MachineName;
		}

		/// <summary>
		/// Builds the folder paths under the target directory and adds rules for each of the three
		/// groups. Rules are only added, never removed, so existing entries stay. SetDirAccess
		/// skips missing folders silently. Any failure is rewrapped as an ApplicationException with
		/// the localized message, which buttonNext_Click passes to SetState.
		/// </summary>
		private void SetAccessRights()
		{
			string path = this._targetDir;
			try
			{
				string text = Path.Combine(path, "Bin");
				string text2 = Path.Combine(path, "Cfg");
				string text3 = AInstaller.IdFilePath;
				string text4 = Path.Combine(path, "Exg");
				string text5 = Path.Combine(path, "Hlp");
				string text6 = Path.Combine(path, "Log");
				string text7 = Path.Combine(path, "Spr");
				string text8 = Path.Combine(path, "Stg");
				string text9 = Path.Combine(path, "Stg", "err");
				string text10 = Path.Combine(path, "Tmp");
				string text11 = Path.Combine(path, "Xsd");
				FileSystemRights fileSystemRights = FileSystemRights.FullControl;
				FileSystemRights fileSystemRights2 = FileSystemRights.Read;
				FileSystemRights fileSystemRights3 = FileSystemRights.Delete;
				// Read access to data, attributes and permissions plus Delete, with no write
				// rights.
				FileSystemRights fileSystemRights4 = FileSystemRights.ReadData | FileSystemRights.Delete | FileSystemRights.ReadExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.ReadPermissions;
				FileSystemRights fileSystemRights5 = FileSystemRights.ReadAndExecute;
				// Read and write of data and attributes, including append, but without Delete.
				FileSystemRights fileSystemRights6 = FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes | FileSystemRights.ReadPermissions;
				FileSystemRights fileSystemRights7 = FileSystemRights.Modify;
				string admins = BeltatraGroups.Admins;
				this.SetDirAccess(path, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text, admins, fileSystemRights5, AccessControlType.Allow);
				this.SetDirAccess(text2, admins, fileSystemRights7, AccessControlType.Allow);
				this.SetDirAccess(text4, admins, fileSystemRights4, AccessControlType.Allow);
				this.SetDirAccess(text5, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text6, admins, fileSystemRights6, AccessControlType.Allow);
				this.SetDirAccess(text7, admins, fileSystemRights6, AccessControlType.Allow);
				this.SetDirAccess(text8, admins, fileSystemRights7, AccessControlType.Allow);
				this.SetDirAccess(text9, admins, fileSystemRights6, AccessControlType.Allow);
				// After write rights are granted on Stg\err, this Deny on Delete lets admins add
				// and change files there but not remove them.
				this.SetDirAccess(text9, admins, fileSystemRights3, AccessControlType.Deny);
				this.SetDirAccess(text10, admins, fileSystemRights, AccessControlType.Allow);
				this.SetDirAccess(text11, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text3, admins, fileSystemRights, AccessControlType.Deny);
				this.SetDirAccess(text3, admins, FileSystemRights.ReadData, AccessControlType.Allow);
				// The same variable is reused for the next group. Compared with admins, AIBs get
				// plain Read on Cfg and Spr, Modify on Log, and no explicit rules on Exg or
				// Stg\err.
				admins = BeltatraGroups.AIBs;
				this.SetDirAccess(path, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text, admins, fileSystemRights5, AccessControlType.Allow);
				this.SetDirAccess(text2, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text5, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text6, admins, fileSystemRights7, AccessControlType.Allow);
				this.SetDirAccess(text7, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text8, admins, fileSystemRights7, AccessControlType.Allow);
				this.SetDirAccess(text10, admins, fileSystemRights, AccessControlType.Allow);
				this.SetDirAccess(text11, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text3, admins, fileSystemRights, AccessControlType.Deny);
				this.SetDirAccess(text3, admins, FileSystemRights.ReadData, AccessControlType.Allow);
				// Operators get read/write without Delete on Cfg, Modify on Exg, and on Stg\err
				// only the Deny on Delete.
				admins = BeltatraGroups.Opers;
				this.SetDirAccess(path, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text, admins, fileSystemRights5, AccessControlType.Allow);
				this.SetDirAccess(text2, admins, fileSystemRights6, AccessControlType.Allow);
				this.SetDirAccess(text4, admins, fileSystemRights7, AccessControlType.Allow);
				this.SetDirAccess(text5, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text6, admins, fileSystemRights6, AccessControlType.Allow);
				this.SetDirAccess(text7, admins, fileSystemRights6, AccessControlType.Allow);
				this.SetDirAccess(text8, admins, fileSystemRights7, AccessControlType.Allow);
				this.SetDirAccess(text9, admins, fileSystemRights3, AccessControlType.Deny);
				this.SetDirAccess(text10, admins, fileSystemRights, AccessControlType.Allow);
				this.SetDirAccess(text11, admins, fileSystemRights2, AccessControlType.Allow);
				this.SetDirAccess(text3, admins, fileSystemRights, AccessControlType.Deny);
				this.SetDirAccess(text3, admins, FileSystemRights.ReadData, AccessControlType.Allow);
			}
			catch (Exception ex)
			{
				throw new ApplicationException(string.Format(Properties.Resources.beltatraSetupFolderRightsError, ex.Message));
			}
		}

		private void SetDirAccess(string dirPath, string usname, FileSystemRights right, AccessControlType act)
		{
			// The pattern needs at least one character and rejects <, >, |, NUL and the double
			// quote, so an empty path throws as well.
			if (!Regex.IsMatch(dirPath, "^[^<>|\0\"]+$"))
            {
				throw new ArgumentException(Properties.Resources.beltatraBadDirectoryName);
			}
			DirectoryInfo directoryInfo = new DirectoryInfo(dirPath);
			// A missing directory is skipped without any log entry.
			if (!directoryInfo.Exists)
			{
				return;
			}
			DirectorySecurity accessControl = directoryInfo.GetAccessControl();
			// Deny rules are inherited by files only; Allow rules are inherited by files and
			// subfolders.
			InheritanceFlags inheritanceFlags = ((AccessControlType.Deny == act) ? InheritanceFlags.ObjectInherit : InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit);
			// No propagation flag: each rule applies to the folder itself as well as to what it
			// contains.
			PropagationFlags propagationFlags = PropagationFlags.None;
			FileSystemAccessRule fileSystemAccessRule = new FileSystemAccessRule(usname, right, inheritanceFlags, propagationFlags, act);
			accessControl.AddAccessRule(fileSystemAccessRule);
			directoryInfo.SetAccessControl(accessControl);
			// Logs the group, whether the rule granted or denied access, the path and the rights
			// value.
			this.AddMsg(usname + ": " + ((AccessControlType.Allow == act) ? Properties.Resources.beltatraSetupSetRights : Properties.Resources.beltatraSetupResetRights) + dirPath + ": " + right.ToString());
		}

		/// <summary>
		/// A timeout of -1 waits with no limit, and values below -1 do not wait at all. A value of
		/// 0 or more waits that many milliseconds and shows a message if the process is still
		/// running. The process is not stopped. If Process.Start returns null, nothing is awaited.
		/// </summary>
		private void ShellExec(string path, string args, int timeout)
		{
			if (!Regex.IsMatch(path, "^[^<>|\0\"]+$"))
            {
				throw new ArgumentException(Properties.Resources.beltatraBadExecutableFileName);
			}
			ProcessStartInfo startInfo = new ProcessStartInfo(path, args);
			using Process process = Process.Start(startInfo);
			if (process != null && timeout >= -1 && !process.WaitForExit(timeout))
			{
				MessageBox.Show(string.Format(Properties.Resources.beltatraSetupLogTimeIsOver, path), Application.ProductName);
			}
		}

		/// <summary>
		/// Without admin rights the form closes at once. Errors from the previous-installation
		/// lookup are swallowed on purpose so the wizard can still run.
		/// </summary>
		private void SetupForm_Load(object sender, EventArgs e)
		{
			if (!Program.IsAdmin())
			{
				MessageBox.Show(Properties.Resources.adminNeeded, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this.Close();
				return;
			}
			WaitBox waitBox = new WaitBox();
			try
			{
				// If the lookup fails or finds nothing, the default c:\beltatra set in the constructor
				// is kept.
				string text = this.Installer.findLastInstallation("OBVEZA-BELTATRA", "beltatra.exe");
				if (!string.IsNullOrEmpty(text))
				{
					this.tbTargetDir.Text = text;
				}
			}
			catch
			{
			}
			waitBox.Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// KeyPreview is set in InitializeComponent, so Enter on any control reaches this handler
		/// and triggers Next.
		/// </summary>
		private void SetupForm_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.buttonNext.PerformClick();
			}
		}

		/// <summary>
		/// Appends the text and a CRLF by replacing the whole Text, so the log only grows.
		/// </summary>
		internal void AddMsg(string text)
		{
			TextBox textBox = this.tbMsg;
			textBox.Text = textBox.Text + text + "\r\n";
		}

		/// <summary>
		/// A borderless, centered 300x100 form with a status label. DoEvents after Show lets it
		/// paint before the blocking work that follows on the UI thread.
		/// </summary>
		private sealed class WaitBox : IDisposable
		{
			private Form wait;
			public WaitBox()
			{
				this.wait = new Form();
				this.wait.FormBorderStyle = FormBorderStyle.None;
				this.wait.Size = new Size(300, 100);
				this.wait.StartPosition = FormStartPosition.CenterScreen;
                var label = new Label
                {
                    AutoSize = false,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Dock = DockStyle.Fill,
                    Text = Properties.Resources.beltatraSetupPleaseWaitStatus
                };
                this.wait.Controls.Add(label);
				this.wait.Show();
				Application.DoEvents();
			}

			public void Close()
			{
				// Close does not clear the field, so Dispose can still be called afterwards.
				// Dispose clears it, and after that both calls do nothing.
				if (this.wait == null)
				{
					return;
				}
				this.wait.Close();
				Application.DoEvents();
			}

			public void Dispose()
			{
				if (this.wait == null)
				{
					return;
				}
				this.wait.Close();
				this.wait.Dispose();
				this.wait = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Texts and layout for each control come from the form's resources. Cancel is the
		/// CancelButton, so Esc closes the form. The log box is read-only.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SetupForm));
			this.buttonCancel = new Button();
			this.label1 = new Label();
			this.buttonDir = new Button();
			this.tbTargetDir = new TextBox();
			this.buttonNext = new Button();
			this.cbCreateGroups = new CheckBox();
			this.tbMsg = new TextBox();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// buttonDir
			// 
			resources.ApplyResources(this.buttonDir, "buttonDir");
			this.buttonDir.Name = "buttonDir";
			this.buttonDir.UseVisualStyleBackColor = true;
			this.buttonDir.Click += new EventHandler(this.buttonDir_Click);
			// 
			// tbTargetDir
			// 
			resources.ApplyResources(this.tbTargetDir, "tbTargetDir");
			this.tbTargetDir.Name = "tbTargetDir";
			// 
			// buttonNext
			// 
			resources.ApplyResources(this.buttonNext, "buttonNext");
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.UseVisualStyleBackColor = true;
			this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
			// 
			// cbCreateGroups
			// 
			resources.ApplyResources(this.cbCreateGroups, "cbCreateGroups");
			this.cbCreateGroups.Name = "cbCreateGroups";
			this.cbCreateGroups.UseVisualStyleBackColor = true;
			// 
			// tbMsg
			// 
			resources.ApplyResources(this.tbMsg, "tbMsg");
			this.tbMsg.Name = "tbMsg";
			this.tbMsg.ReadOnly = true;
			// 
			// SetupForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.tbMsg);
			this.Controls.Add(this.cbCreateGroups);
			this.Controls.Add(this.tbTargetDir);
			this.Controls.Add(this.buttonDir);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonCancel);
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetupForm";
			this.Load += new EventHandler(this.SetupForm_Load);
			this.KeyDown += new KeyEventHandler(this.SetupForm_KeyDown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
