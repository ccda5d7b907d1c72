using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using beltatra.Cfg;
using beltatra.Cfg.ConfigMappers;
using beltatra.Cfg.Helpers;
using beltatra.Common.UI;
using beltatra.Mon;
using beltatra.Oper.Properties;
using beltatra.Stg;
using beltatra.Usr;

using cos.Ufebs;
using cos.Ufebs.Serialization;
using obveza.Logs;
using obveza.Ufebs;
using obveza.Ufebs.Enums;

namespace beltatra.Oper
{
	/// <summary>
	/// The operator's main window: the document and message lists (their toolbars view as a report,
	/// save, print and delete), new documents through EsidChoiceForm and the form of the chosen
	/// type, the message number, the current branch, the operational day and About.
	/// </summary>
	public class OperForm : BaseMainForm, IOperForm
	{
		/// <summary>Install folders the operator's work needs.</summary>
		private static readonly string[] NeededFolders = { "Bin", "Cfg", "Stg", "Xsd", "Spr" };

		/// <summary>Folders whose files the installed-files map lists and which must all be there.</summary>
		private static readonly string[] MappedFolders = { "Bin", "Xsd", @"Xsd\ed", @"Xsd\iso20022", @"Xsd\iso20022\tslc" };

		private readonly OperFormPresenter _presenter = new OperFormPresenter();
		private readonly ToolStripStatusLabel _day = new ToolStripStatusLabel();
		private readonly ToolStripStatusLabel _uic = new ToolStripStatusLabel();
		private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };

		public event EventHandler OperFormLoad;

		public OperForm()
		{
			Text = ApplicationState.Name;
			ClientSize = new Size(900, 600);
			StartPosition = FormStartPosition.CenterScreen;
			_tabs.TabPages.Add(Page(Resources.operDocuments, DocView.View));
			var messages = new SplitContainer { Orientation = Orientation.Horizontal };
			messages.Panel1.Controls.Add(Box(Resources.operSent, MsgView.View));
			messages.Panel2.Controls.Add(Box(Resources.operReceived, RcvView.View));
			_tabs.TabPages.Add(Page(Resources.operMessages, messages));
			var status = new StatusStrip();
			status.Items.AddRange(new ToolStripItem[] { _day, _uic });
			var menu = new MenuStrip();
			menu.Items.Add(Menu(Resources.operMenuDocument,
				Item(Resources.operMenuNew, Keys.Control | Keys.N, NewDocument),
				new ToolStripSeparator(),
				Item(Resources.operMenuExit, Keys.None, Close)));
			menu.Items.Add(Menu(Resources.operMenuService,
				Item(Resources.operMenuEdNo, Keys.None, () => ShowDialog(new FEdNoFormDialog())),
				Item(Resources.operMenuBranch, Keys.None, ChooseBranch),
				Item(Resources.operMenuDay, Keys.None, OpenDay)));
			menu.Items.Add(Menu(Resources.operMenuHelp, Item(Resources.operMenuAbout, Keys.F1, AboutBox.Execute)));
			Controls.Add(_tabs);
			Controls.Add(status);
			Controls.Add(menu);
			MainMenuStrip = menu;
			ShowUic();
			_presenter.SetForm(this);
		}

		/// <summary>Started by the start for the Operator role; returns when the window is closed.</summary>
		public static void Run()
		{
			Application.Run(new OperForm());
		}

		/// <summary>
		/// Null when the install tree has what the operator needs: its folders and every file the
		/// installed-files map lists; otherwise what is missing.
		/// </summary>
		public static string checkARM()
		{
			foreach (string folder in NeededFolders)
			{
				string path = Path.Combine(Directories.Root, folder);
				if (!Directory.Exists(path))
					return string.Format(Resources.operMissing, path);
			}
			if (!Directories.IsFileExists(Directories.Common.Cfg, "hashmap.cfg"))
				return string.Format(Resources.operMissing, Path.Combine(Directories.Common.Cfg, "hashmap.cfg"));
			HashMap map = HashMap.LoadHashes();
			foreach (string folder in MappedFolders)
			{
				foreach (string file in map.GetNames(folder))
				{
					string path = Path.Combine(Directories.Root, folder.Replace('\\', Path.DirectorySeparatorChar), file);
					if (!File.Exists(path))
						return string.Format(Resources.operMissing, path);
				}
			}
			return null;
		}

		public void SetOperationalDay(string day)
		{
			// The day may change on a notice from a gate's thread.
			if (InvokeRequired)
				BeginInvoke(new Action<string>(SetOperationalDay), day);
			else
				_day.Text = string.Format(Resources.operDay, day);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			DocView.View.BeforeDeleteRecordControl += ConfirmDelete;
			MsgView.View.BeforeDeleteRecordControl += ConfirmDelete;
			RcvView.View.BeforeDeleteRecordControl += ConfirmDelete;
			OperFormLoad?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Delete in the lists removes a record only once the operator says Yes.</summary>
		private bool ConfirmDelete(IStorageForGui stg, string key)
		{
			return MsgBox.Show(this, string.Format(Resources.operDeleteQuestion, key), Resources.formDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>The lists outlive the window: the start's Done keeps their layout.</summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			DocView.View.BeforeDeleteRecordControl -= ConfirmDelete;
			MsgView.View.BeforeDeleteRecordControl -= ConfirmDelete;
			RcvView.View.BeforeDeleteRecordControl -= ConfirmDelete;
			DocView.View.Parent = null;
			MsgView.View.Parent = null;
			RcvView.View.Parent = null;
			base.OnFormClosed(e);
		}

		/// <summary>The form that creates a document of a type EsidChoiceForm offers.</summary>
		internal static BaseEsidForm CreateEsidForm(DocTypes type)
		{
			switch (type)
			{
				case DocTypes.ED501: return new ED501Form(null);
				case DocTypes.ED503: return new ED503Form(null);
				case DocTypes.ED504: return new ED504Form(null);
				case DocTypes.ED506: return new ED506Form(null);
				case DocTypes.ED509: return new ED509Form(null);
				case DocTypes.ED512: return new ED512Form(null);
				case DocTypes.ED513: return new ED513Form(null);
				case DocTypes.ED514: return new ED514Form(null);
				case DocTypes.ED540: return new ED540Form(null);
				case DocTypes.ED542: return new ED542Form(null);
				case DocTypes.ED573: return new ED573Form(null);
				case DocTypes.ED599: return new ED599Form(null);
				default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}

		/// <summary>
		/// Stores a numbered and validated document in the input storage in a signed envelope, in
		/// the state the gates give documents they hand on to the exchange; returns the record id.
		/// </summary>
		internal static string StoreDocument(Esid ed)
		{
			var xml = new MemoryStream();
			new EDSerializer().Serialize(xml, ed);
			var attributes = new StorageAttributes
			{
				DocType = ed.edType,
				State = DocState.Registered,
				Source = DocSource.Gate,
				EDNo = ed.EDNo,
				EDDate = ed.EDDate,
				EDAuthor = ed.EDAuthor,
				// Named as the gates name theirs: author_date_number.type (the MT gate's 1111111111_2024-01-15_7.503).
				FileName = ed.EDAuthor + "_" + ed.EDDate + "_" + ed.EDNo + "." + (int)ed.edType,
				UserName = BeltatraUsr.UserName
			};
			string id = BeltatraStg.Storages.Input.Insert(Utils.MakeSigEnvelopeStream(Utils.MakeSigEnvelope(xml.ToArray())), attributes);
			ObvezaLog.Print(LogMsgTypes.Info, Resources.esidSaveDoc, string.Format(Resources.operDocStored, ed.edType, ed.EDNo, ed.EDDate, id));
			return id;
		}

		private void NewDocument()
		{
			DocTypes type;
			using (var choice = new EsidChoiceForm())
			{
				if (choice.ShowDialog(this) != DialogResult.OK || choice.EsidType == 0)
					return;
				type = choice.EsidType;
			}
			using (BaseEsidForm form = CreateEsidForm(type))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
				{
					StoreDocument(form.Document);
					DocView.View.RefreshList();
				}
			}
		}

		/// <summary>Makes the chosen branch the current UIC: new documents are numbered and sent as it.</summary>
		private void ChooseBranch()
		{
			using (var dialog = new BranchBrowseDialog())
			{
				if (dialog.ShowDialog(this) != DialogResult.OK || dialog.SelectedUis.Length == 0)
					return;
				OperatorConfigMapper.ClientInfo.Uic = dialog.SelectedUis;
				OperatorConfigMapper.CreateFile();
				BeltatraSeq.Init(dialog.SelectedUis);
				ShowUic();
			}
		}

		private void OpenDay()
		{
			var picker = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(12, 52) };
			if (beltatraCfg.Processing.ProcessingDate != DateTime.MinValue)
				picker.Value = beltatraCfg.Processing.ProcessingDate;
			using (var dialog = new GradientDialog { Caption = Resources.operDayCaption, ClientSize = new Size(300, 130), AcceptButtonVisible = true, AssignAcceptButton = true, AssignCancelButton = true })
			{
				dialog.Controls.Add(picker);
				if (dialog.ShowDialog(this) == DialogResult.OK)
					_presenter.ChangeDay(picker.Value.ToString("dd.MM.yyyy"));
			}
		}

		private void ShowUic()
		{
			_uic.Text = string.Format(Resources.operUic, OperatorConfigMapper.ClientInfo.Uic);
		}

		private void ShowDialog(Form dialog)
		{
			using (dialog)
				dialog.ShowDialog(this);
		}

		private static TabPage Page(string text, Control content)
		{
			var page = new TabPage(text);
			content.Dock = DockStyle.Fill;
			page.Controls.Add(content);
			return page;
		}

		private static GroupBox Box(string text, Control content)
		{
			var box = new GroupBox { Text = text, Dock = DockStyle.Fill };
			content.Dock = DockStyle.Fill;
			box.Controls.Add(content);
			return box;
		}

		private static ToolStripMenuItem Menu(string text, params ToolStripItem[] items)
		{
			var menu = new ToolStripMenuItem(text);
			menu.DropDownItems.AddRange(items);
			return menu;
		}

		private static ToolStripMenuItem Item(string text, Keys keys, Action action)
		{
			var item = new ToolStripMenuItem(text) { ShortcutKeys = keys };
			item.Click += (s, e) =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					ErrorBox.Show(ex, true);
				}
			};
			return item;
		}
	}
}
