using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using beltatra.Cfg.Helpers;
using beltatra.Common.UI;
using beltatra.MELNEMEX.Properties;
using beltatra.Stg;
using beltatra.Usr;

using obveza.Logs;
using obveza.Tools;

namespace beltatra.MELNEMEX
{
	/// <summary>
	/// The journal editor's window: the journal check, repair and backup as logrecovery does them,
	/// and the archive and clearing of the storages and the clearing of the exchange folders up to a
	/// date, each run in the mode DlgPrm keeps in the user options.
	/// </summary>
	public class MELNEMEXForm : BaseMainForm
	{
		private const string PRM_OPTION = "Melnemex\\Params";
		private const string LOG_DIR_OPTION = "Melnemex\\LogBackup\\Directory";
		private const string STG_DIR_OPTION = "Melnemex\\StgBackup\\Directory";

		private DlgPrm _prm;
		private readonly DateTimePicker _archDate = Picker(), _clearStgDate = Picker(), _clearDirDate = Picker();
		private readonly ComboBox _archMode = Modes(), _clearStgMode = Modes(), _clearDirMode = Modes();
		private readonly CheckBox _synchro = new CheckBox { Text = Resources.melSynchro, AutoSize = true };

		public MELNEMEXForm()
		{
			Text = ApplicationState.Name;
			ClientSize = new Size(560, 240);
			StartPosition = FormStartPosition.CenterScreen;
			var run = new Button { Text = Resources.melRun, AutoSize = true };
			run.Click += (s, e) => Do(RunJobs);
			var jobs = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8) };
			jobs.Controls.AddRange(new Control[] {
				Caption(Resources.melArchStg), _archDate, _archMode,
				Caption(Resources.melClearStg), _clearStgDate, _clearStgMode,
				Caption(Resources.melClearDir), _clearDirDate, _clearDirMode,
				_synchro, new Label(), run });
			jobs.SetColumnSpan(_synchro, 2);
			var menu = new MenuStrip();
			menu.Items.Add(Menu(Resources.melMenuJournal,
				Item(Resources.melMenuCheck, Keys.None, CheckJournal),
				Item(Resources.melMenuBackup, Keys.None, () => BackupJournal(false)),
				new ToolStripSeparator(),
				Item(Resources.melMenuExit, Keys.None, Close)));
			menu.Items.Add(Menu(Resources.melMenuHelp, Item(Resources.melMenuAbout, Keys.F1, AboutBox.Execute)));
			Controls.Add(jobs);
			Controls.Add(menu);
			MainMenuStrip = menu;

			_prm.setPrm(BeltatraUsr.Options[PRM_OPTION] ?? "");
			_archMode.SelectedIndex = (int)_prm.archStgMode;
			_clearStgMode.SelectedIndex = (int)_prm.clearStgMode;
			_clearDirMode.SelectedIndex = (int)_prm.clearDirMode;
			_archDate.Value = _prm.archStgDate;
			_clearStgDate.Value = _prm.clearStgDate;
			_clearDirDate.Value = _prm.clearDirDate;
			// With synchro the clearing runs up to the archive date.
			_synchro.CheckedChanged += (s, e) => Synchronize();
			_archDate.ValueChanged += (s, e) => Synchronize();
			_synchro.Checked = _prm.synchro;
		}

		/// <summary>Started by the start for the journal editor; returns when the window is closed.</summary>
		public static void Run()
		{
			Application.Run(new MELNEMEXForm());
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			ReadPrm();
			BeltatraUsr.Options[PRM_OPTION] = _prm.ToString();
			base.OnFormClosed(e);
		}

		private void Synchronize()
		{
			_clearStgDate.Enabled = _clearDirDate.Enabled = !_synchro.Checked;
			if (_synchro.Checked)
				_clearStgDate.Value = _clearDirDate.Value = _archDate.Value;
		}

		private void ReadPrm()
		{
			_prm.archStgMode = (BackupMode)_archMode.SelectedIndex;
			_prm.clearStgMode = (BackupMode)_clearStgMode.SelectedIndex;
			_prm.clearDirMode = (BackupMode)_clearDirMode.SelectedIndex;
			_prm.archStgDate = _archDate.Value.Date;
			_prm.clearStgDate = _clearStgDate.Value.Date;
			_prm.clearDirDate = _clearDirDate.Value.Date;
			_prm.synchro = _synchro.Checked;
		}

		/// <summary>
		/// The three jobs in turn, each in its mode: asked, always or never. A failed archive stops
		/// the run before anything is cleared.
		/// </summary>
		private void RunJobs()
		{
			ReadPrm();
			BeltatraUsr.Options[PRM_OPTION] = _prm.ToString();
			IUniversalStorage[] storages = { BeltatraStg.Storages.Input, BeltatraStg.Storages.Send, BeltatraStg.Storages.Received,
				BeltatraStg.Storages.Accept, BeltatraStg.Storages.Error };
			// The start does not open the storages for the journal editor; Done closes them.
			foreach (IUniversalStorage storage in storages.Where(s => !s.IsInited))
				storage.Init();

			if (Confirm(_prm.archStgMode, Resources.melArchStg, _prm.archStgDate))
			{
				string dir = ChooseFolder();
				if (dir != null)
				{
					string zipFileName = Path.Combine(dir, "kbrsSTG" + DateTime.Now.ToString("yyyyMMddHHmmss") + "by" + BeltatraCore.SystemUser + ".zip");
					int count = 0;
					WriteZip(zipFileName, zip => count = storages.Sum(s => ArchiveStorage(s, _prm.archStgDate, zip)));
					Report(Resources.melArchStg, string.Format(Resources.melArchived, count, zipFileName));
				}
			}
			if (Confirm(_prm.clearStgMode, Resources.melClearStg, _prm.clearStgDate))
				Report(Resources.melClearStg, string.Format(Resources.melRecordsRemoved, storages.Sum(s => ClearStorage(s, _prm.clearStgDate))));
			if (Confirm(_prm.clearDirMode, Resources.melClearDir, _prm.clearDirDate))
				Report(Resources.melClearDir, string.Format(Resources.melFilesRemoved, ClearFolder(Path.Combine(Directories.Root, "Exg"), _prm.clearDirDate)));
		}

		private bool Confirm(BackupMode mode, string job, DateTime date)
		{
			return mode == BackupMode.ALWAYS || mode == BackupMode.ASK && MsgBox.Show(this, string.Format(Resources.melConfirm, job, date.ToShortDateString()),
				Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		private string ChooseFolder()
		{
			using (var dlg = new FolderBrowserDialog { SelectedPath = BeltatraUsr.Options[STG_DIR_OPTION] ?? "" })
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return null;
				return BeltatraUsr.Options[STG_DIR_OPTION] = dlg.SelectedPath;
			}
		}

		private void Report(string job, string text)
		{
			ObvezaLog.Print(LogMsgTypes.Info, job, text);
			MsgBox.Show(this, text, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>Ids of the records whose document date is before the date.</summary>
		private static string[] Older(IUniversalStorage storage, DateTime date)
		{
			return storage.GetEdDates(date).SelectMany(edDate =>
			{
				var filter = new FilterAttributes();
				filter.Add(StorageAttribute.EDDate, AttributeType.Date, new Filter(edDate));
				return storage.Find(filter);
			}).ToArray();
		}

		/// <summary>Writes the data files of the records dated before the date into the zip, in a folder named after the storage.</summary>
		internal static int ArchiveStorage(IUniversalStorage storage, DateTime date, UarmZip zip)
		{
			string[] ids = Older(storage, date);
			foreach (string id in ids)
				zip.WriteFile(storage.GetDataFilename(id), "", "/" + storage.NickName);
			return ids.Length;
		}

		internal static int ClearStorage(IUniversalStorage storage, DateTime date)
		{
			string[] ids = Older(storage, date);
			storage.BeginUpdate();
			foreach (string id in ids)
				storage.Delete(id);
			storage.EndUpdate();
			return ids.Length;
		}

		/// <summary>Deletes the files last written before the date anywhere under the folder; the folders stay.</summary>
		internal static int ClearFolder(string dir, DateTime date)
		{
			FileInfo[] files = new DirectoryInfo(dir).GetFiles("*", SearchOption.AllDirectories).Where(f => f.LastWriteTime < date).ToArray();
			foreach (FileInfo file in files)
				file.Delete();
			return files.Length;
		}

		/// <summary>Checks the journal; a damaged one is, once confirmed, archived whole and started anew.</summary>
		private void CheckJournal()
		{
			if (BeltatraCore.CheckLog() && MsgBox.Show(this, string.Format(Resources.melRepairQuestion, ObvezaLog.LastCrashLogFileName),
				Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				BackupJournal(true);
		}

		/// <summary>
		/// Archives the journal's dated folders into the folder the editor chooses: for a repair all of
		/// them, which are then removed; otherwise those before the chosen date, which stay.
		/// </summary>
		private void BackupJournal(bool repair)
		{
			var dlg = new BackupLogDialog { Dir = BeltatraUsr.Options[LOG_DIR_OPTION], DatesEnabled = !repair, Date = DateTime.Today, DoClear = repair, DoClearEnabled = false };
			if (dlg.ShowDialog(this) != DialogResult.OK)
				return;
			BeltatraUsr.Options[LOG_DIR_OPTION] = dlg.Dir;
			// The same rule as logrecovery: the backup stays within the workstation's tree; an empty folder is refused alike.
			if (string.IsNullOrWhiteSpace(dlg.Dir) || !Path.GetFullPath(dlg.Dir).StartsWith(Directory.GetParent(Directory.GetCurrentDirectory()).FullName))
				throw new ObvezaApplicationException(Resources.melWrongDirectory);

			var root = new DirectoryInfo(Directories.Common.Log);
			string limit = dlg.Date.ToString("yyyyMMdd");
			DirectoryInfo[] dirs = root.GetDirectories("????????").Where(d => repair || string.CompareOrdinal(d.Name, limit) < 0).ToArray();
			string zipFileName = Path.Combine(dlg.Dir, "kbrsLOG" + DateTime.Now.ToString("yyyyMMddHHmmss") + "by" + BeltatraCore.SystemUser + ".zip");
			BackupLog(zipFileName, root, dirs);
			if (repair)
				ClearLog(root, dirs);
			Report(Resources.melMenuBackup, string.Format(repair ? Resources.melLogRepaired : Resources.melLogArchived, zipFileName));
		}

		/// <summary>The main hash file, the dated folders (hash file and logs) and the error markers, those that are there.</summary>
		internal static void BackupLog(string zipFileName, DirectoryInfo root, DirectoryInfo[] dirs)
		{
			WriteZip(zipFileName, zip =>
			{
				if (File.Exists(MainLogsHashFile.FileName))
					zip.WriteFile(MainLogsHashFile.FileName, "", "");
				foreach (DirectoryInfo di in dirs)
				{
					var day = new HashedDateLogsDirectory(di.Name);
					foreach (string file in day.GetLogFiles(true).Where(File.Exists))
						zip.WriteFile(file, "", "/" + day.FolderName);
				}
				foreach (ErrorHashFile hashFile in ErrorHashFile.getAll())
					zip.WriteFile(hashFile.FullFileName, "", "/" + root.Name);
			});
		}

		/// <summary>
		/// Removes the archived folders and the loose files of the journal root, opens a new journal
		/// and replays the recovery report into it.
		/// </summary>
		internal static void ClearLog(DirectoryInfo root, DirectoryInfo[] dirs)
		{
			foreach (DirectoryInfo di in dirs.Where(d => d.Exists))
				di.Delete(true);
			foreach (FileInfo fi in root.GetFiles())
				if (FileOperations.touchFile(fi.FullName, true, FileShare.None, 10))
					fi.Delete();
			Exception error = ObvezaLog.Init(new HashedMainLogsDirectory(root.FullName), "beltatra", "ARM OBVEZA BELTATRA");
			if (error != null)
				throw error;
			if (File.Exists(ObvezaLog.LastCrashLogFileName))
			{
				foreach (string line in File.ReadAllLines(ObvezaLog.LastCrashLogFileName, Encoding.GetEncoding(1251)))
					ObvezaLog.Print(LogMsgTypes.Info, Resources.melReport, line);
				File.Delete(ObvezaLog.LastCrashLogFileName);
			}
		}

		/// <summary>A zip that is not written whole is deleted.</summary>
		private static void WriteZip(string zipFileName, Action<UarmZip> write)
		{
			try
			{
				using (var zip = new UarmZip(zipFileName))
					write(zip);
			}
			catch (Exception)
			{
				if (File.Exists(zipFileName))
					File.Delete(zipFileName);
				throw;
			}
		}

		private void Do(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				ErrorBox.Show(ex, true);
			}
		}

		private static DateTimePicker Picker()
		{
			return new DateTimePicker { Format = DateTimePickerFormat.Short };
		}

		private static ComboBox Modes()
		{
			var modes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			// In the order of BackupMode.
			modes.Items.AddRange(new object[] { Resources.melModeAsk, Resources.melModeAlways, Resources.melModeNever });
			return modes;
		}

		private static Label Caption(string text)
		{
			return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
		}

		private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
		{
			var menu = new ToolStripMenuItem(text);
			menu.DropDownItems.AddRange(items);
			return menu;
		}

		private ToolStripMenuItem Item(string text, Keys keys, Action action)
		{
			var item = new ToolStripMenuItem(text) { ShortcutKeys = keys };
			item.Click += (s, e) => Do(action);
			return item;
		}
	}
}
