/*
 * Collects first-time settings through combo boxes, text fields and a check box, each read and
 * written through a property, and builds a user list with AddUser and DeleteUser. _users and the
 * rows of lvUsers are kept parallel: row i of the list view shows _users[i], which is why adding
 * and deleting always touch both. Modified is cleared once the dialog is shown and set again by
 * any edit, so setting the properties beforehand does not count as a change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using obveza.Tools;
using obveza.Tools.UserTools;
using beltatra.Cfg.EnumTypes;
using beltatra.Common.UI;
using beltatra.Properties;
using beltatra.Usr;

namespace beltatra
{
    /// <summary>
    /// First-time configuration: where the storages live and the first users of the workstation.
    /// </summary>
    public class InstallDialog : GradientDialog
    {
        /// <summary>
        /// EnumBox selects the first enum value, so the StgType and AuthType getters never cast an
        /// empty selection.
        /// </summary>
        private readonly ComboBox cbStgType = EnumBox(typeof(StorageType));
        private readonly ComboBox cbAuthType = EnumBox(typeof(StorageAuthenticationType));
        private readonly ComboBox cbRole = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
        private readonly CheckBox chDelayLoad = new CheckBox { Text = Resource.installDelayLoad, AutoSize = true };
        private readonly TextBox tbServer = new TextBox(), tbBase = new TextBox();
        private readonly ListView lvUsers = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
        private readonly List<UserInfo> _users = new List<UserInfo>();

        public InstallDialog()
        {
            Caption = Resource.installCaption;
            AssignAcceptButton = true;
            AssignCancelButton = true;
            ClientSize = new Size(520, 420);
            // Only these three roles are offered for new users.
            foreach (UserRole role in new[] { UserRole.Operator, UserRole.Administrator, UserRole.AuthorizedBeltatraJournalEditor })
                cbRole.Items.Add(role);
            // Format changes only the shown text; the items stay UserRole values, which AddUser
            // casts back.
            cbRole.Format += (s, e) => e.Value = UserTools.GetUserRoleName((UserRole)e.ListItem);
            cbRole.SelectedIndex = 0;
            lvUsers.Columns.Add(Resource.installUserName, 150);
            lvUsers.Columns.Add(Resource.installFullName, 200);
            lvUsers.Columns.Add(Resource.installRole, 130);
            var btnAdd = new Button { Text = Resource.installAddUser, AutoSize = true };
            var btnDelete = new Button { Text = Resource.installDeleteUser, AutoSize = true };
            btnAdd.Click += (s, e) => AddUser();
            btnDelete.Click += (s, e) => DeleteUser();

            var fields = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(8) };
            fields.Controls.AddRange(new Control[] { new Label { Text = Resource.installStorageType, AutoSize = true }, cbStgType,
                new Label { Text = Resource.installServer, AutoSize = true }, tbServer, new Label { Text = Resource.installDatabase, AutoSize = true }, tbBase,
                new Label { Text = Resource.installAuthentication, AutoSize = true }, cbAuthType, new Label(), chDelayLoad });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { cbRole, btnAdd, btnDelete });
            var content = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 40, 0, 40) };
            // Controls added later dock first, so fields takes the top and buttons the bottom
            // before lvUsers, added first, fills what remains.
            content.Controls.Add(lvUsers);
            content.Controls.Add(buttons);
            content.Controls.Add(fields);
            Controls.Add(content);
            // Puts the panel behind the controls the dialog already holds, so they are not covered
            // by it.
            content.SendToBack();

            // For the combo boxes TextChanged also fires when the selection changes, but a check
            // box changes its text only when relabelled, hence the separate CheckedChanged
            // handler.
            foreach (Control field in new Control[] { cbStgType, cbAuthType, tbServer, tbBase, chDelayLoad })
                field.TextChanged += (s, e) => Modified = true;
            chDelayLoad.CheckedChanged += (s, e) => Modified = true;
        }

        public StorageType StgType { get { return (StorageType)cbStgType.SelectedItem; } set { cbStgType.SelectedItem = value; } }
        public StorageAuthenticationType AuthType { get { return (StorageAuthenticationType)cbAuthType.SelectedItem; } set { cbAuthType.SelectedItem = value; } }
        public bool DelayLoad { get { return chDelayLoad.Checked; } set { chDelayLoad.Checked = value; } }
        public string Server { get { return tbServer.Text; } set { tbServer.Text = value; } }
        public string Base { get { return tbBase.Text; } set { tbBase.Text = value; } }
        /// <summary>
        /// Reads and sets the Cancel button that GradientDialog creates.
        /// </summary>
        public bool CanselEnabled { get { return btnCancel.Enabled; } set { btnCancel.Enabled = value; } }

        /// <summary>
        /// True once the operator changed a setting or the user list after the dialog was shown.
        /// </summary>
        public bool Modified { get; private set; }

        public IReadOnlyList<UserInfo> Users
        {
            get { return _users; }
        }

        private static ComboBox EnumBox(Type enumType)
        {
            var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (object value in Enum.GetValues(enumType))
                box.Items.Add(value);
            box.SelectedIndex = 0;
            return box;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Setting Server, Base or the other properties before showing fires TextChanged, so
            // the flag is cleared here to count only the operator's edits.
            Modified = false;
        }

        private void AddUser()
        {
            // The role is taken from cbRole before UserDialog opens, and the new user is given
            // that role.
            var role = (UserRole)cbRole.SelectedItem;
            using (var dlg = new UserDialog(role, false))
            {
                // A cancelled dialog or an empty user name adds nothing.
                if (dlg.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(dlg.UserName))
                    return;
                _users.Add(new UserInfo { UserName = dlg.UserName, FullName = dlg.FullName, Role = role });
                lvUsers.Items.Add(new ListViewItem(new[] { dlg.UserName, dlg.FullName, UserTools.GetUserRoleName(role) }));
                Modified = true;
            }
        }

        private void DeleteUser()
        {
            // Only the first selected row is removed; with no selection nothing happens.
            if (lvUsers.SelectedIndices.Count == 0)
                return;
            int index = lvUsers.SelectedIndices[0];
            // The same index is removed from _users and lvUsers to keep them parallel.
            _users.RemoveAt(index);
            lvUsers.Items.RemoveAt(index);
            Modified = true;
        }
    }
}
