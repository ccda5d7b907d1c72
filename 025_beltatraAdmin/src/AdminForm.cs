/*
 * The administrator's window over the user storage. A menu action or a double-click runs through
 * Guard, calls BeltatraUsr to add, edit, delete or change a role, and then rebuilds the list with
 * LoadUsers, so the view always reflects the storage after each change. Each row's Tag holds its
 * UserInfo, and that is how the Selected property picks the user to work on. Both Delete and
 * SetRole refuse the account of the current user.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using beltatra.Common.UI;
using beltatra.MELNEMEX.Properties;
using beltatra.Usr;

using obveza.Tools;
using obveza.Tools.UserTools;

namespace beltatra.MELNEMEX
{
	/// <summary>
	/// The administrator's window: the user list of the user storage, with add and edit through
	/// UserDialog, delete, role changes and About.
	/// </summary>
	public class AdminForm : BaseMainForm
	{
		/// <summary>
		/// The order here is the order of the entries in both the Add and Role submenus.
		/// </summary>
		private static readonly UserRole[] Roles = { UserRole.Operator, UserRole.Administrator, UserRole.AuthorizedBeltatraJournalEditor };

		internal readonly ListView lvUsers = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Dock = DockStyle.Fill };

		public AdminForm()
		{
			Text = ApplicationState.Name;
			ClientSize = new Size(640, 400);
			StartPosition = FormStartPosition.CenterScreen;
			lvUsers.Columns.Add(Resources.admUserName, 140);
			lvUsers.Columns.Add(Resources.admFullName, 220);
			lvUsers.Columns.Add(Resources.admRole, 130);
			lvUsers.Columns.Add(Resources.admLastChange, 120);
			// A double-click acts like the Edit menu entry and also goes through Guard.
			lvUsers.DoubleClick += (s, e) => Guard(EditSelected);
			var add = new ToolStripMenuItem(Resources.admMenuAdd);
			var role = new ToolStripMenuItem(Resources.admMenuRole);
			foreach (UserRole r in Roles)
			{
				// foreach gives each iteration its own r, so every menu entry calls with its own
				// role rather than the last one. The Add entries end in "..." because they open a
				// dialog.
				add.DropDownItems.Add(Item(UserTools.GetUserRoleName(r) + "...", Keys.None, () => AddUser(r)));
				role.DropDownItems.Add(Item(UserTools.GetUserRoleName(r), Keys.None, () => ChangeRole(r)));
			}
			var menu = new MenuStrip();
			menu.Items.Add(Menu(Resources.admMenuUsers, add,
				Item(Resources.admMenuEdit, Keys.Control | Keys.E, EditSelected),
				Item(Resources.admMenuDelete, Keys.Delete, DeleteSelected),
				role,
				new ToolStripSeparator(),
				Item(Resources.admMenuExit, Keys.None, Close)));
			menu.Items.Add(Menu(Resources.admMenuHelp, Item(Resources.admMenuAbout, Keys.F1, AboutBox.Execute)));
			Controls.Add(lvUsers);
			Controls.Add(menu);
			MainMenuStrip = menu;
			// Fills the list once at start; after that, every change reloads it.
			LoadUsers();
		}

		/// <summary>Started by the start for the Administrator role; returns when the window is closed.</summary>
		public static void Run()
		{
			Application.Run(new AdminForm());
		}

		internal void LoadUsers()
		{
			lvUsers.Items.Clear();
			// The UserInfo goes into Tag so the Selected property can return it without looking
			// the user up again.
			foreach (UserInfo ui in BeltatraUsr.GetUsers(false))
				lvUsers.Items.Add(new ListViewItem(new[] { ui.UserName, ui.FullName, UserTools.GetUserRoleName(ui.Role), ui.LastChange.ToString("dd.MM.yyyy HH:mm") }) { Tag = ui });
		}

		/// <summary>False when the name is already in the list.</summary>
		internal bool Add(UserInfo ui)
		{
			// The list is reloaded even when AddUser refuses, so it matches the storage either
			// way.
			bool added = BeltatraUsr.AddUser(ui);
			LoadUsers();
			return added;
		}

		internal void Edit(UserInfo ui)
		{
			BeltatraUsr.UpdUser(ui);
			LoadUsers();
		}

		/// <summary>False for the administrator's own account, which keeps its role.</summary>
		internal bool SetRole(string userName, UserRole role)
		{
			// Checked before any change, so the current user cannot lose their own role.
			if (BeltatraUsr.IsCurrent(userName))
				return false;
			BeltatraUsr.SetUserRole(userName, role);
			LoadUsers();
			return true;
		}

		/// <summary>False for the administrator's own account, which stays.</summary>
		internal bool Delete(string userName)
		{
			if (BeltatraUsr.IsCurrent(userName))
				return false;
			BeltatraUsr.DelUser(userName);
			LoadUsers();
			return true;
		}

		private UserInfo Selected
		{
			// Null when nothing is selected; MultiSelect is off, so there is at most one selected
			// item.
			get { return lvUsers.SelectedItems.Count == 0 ? null : (UserInfo)lvUsers.SelectedItems[0].Tag; }
		}

		private void AddUser(UserRole role)
		{
			using (var dlg = new UserDialog(role, false))
			{
				// Add runs only after OK; a false result, meaning the name already exists, shows a
				// warning, and the list has already been reloaded.
				if (dlg.ShowDialog(this) == DialogResult.OK && !Add(new UserInfo { UserName = dlg.UserName, FullName = dlg.FullName, Role = role }))
					MsgBox.Show(this, string.Format(Resources.admUserExists, dlg.UserName), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void EditSelected()
		{
			UserInfo ui = Selected;
			if (ui == null)
				return;
			using (var dlg = new UserDialog(ui.Role, true) { UserName = ui.UserName, FullName = ui.FullName })
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
					Edit(new UserInfo { UserName = ui.UserName, FullName = dlg.FullName, Role = ui.Role });
			}
		}

		private void ChangeRole(UserRole role)
		{
			UserInfo ui = Selected;
			if (ui != null && !SetRole(ui.UserName, role))
				MsgBox.Show(this, Resources.admOwnAccount, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private void DeleteSelected()
		{
			UserInfo ui = Selected;
			// Leaves without a change when nothing is selected or the user does not answer Yes.
			if (ui == null || MsgBox.Show(this, string.Format(Resources.admDeleteQuestion, ui.UserName), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			if (!Delete(ui.UserName))
				MsgBox.Show(this, Resources.admOwnAccount, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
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
			item.Click += (s, e) => Guard(action);
			return item;
		}

		/// <summary>
		/// Shows any exception from an action in ErrorBox instead of letting it reach the message
		/// loop, so the window stays open.
		/// </summary>
		private static void Guard(Action action)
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
	}
}
