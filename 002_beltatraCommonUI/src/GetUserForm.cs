/*
 * Shows a modal list of the system's account names and returns the one the user picks. UsersList
 * takes the names from BeltatraSec on .NET, and on Mono from /etc/passwd filtered by /etc/shells.
 * The list is read once, when the form is built.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using beltatra.Cfg;
using beltatra.Common.UI.Properties;

namespace obveza.Tools.UserTools
{
    /// <summary>
    /// Picks an account of the system: the local and domain accounts on Windows; under Mono,
    /// where that directory lookup finds nothing, the local accounts with a login shell.
    /// </summary>
    public class GetUserForm : Form
    {
        readonly ListBox lbUsers = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        public static List<string> UsersList
        {
            get
            {
                if (!RuntimeChecker.IsRunningOnMono())
                    return BeltatraSec.ListUser().ToList();
                string[] shells = File.ReadAllLines("/etc/shells");
                // Each passwd line is split on colons, and field index 6 is its login shell; a
                // line with fewer than seven fields is dropped. A line is kept only when that
                // shell equals a whole line of /etc/shells, and its first field, the account name,
                // is returned.
                return File.ReadAllLines("/etc/passwd").Select(l => l.Split(':')).Where(f => f.Length > 6 && shells.Contains(f[6])).Select(f => f[0]).ToList();
            }
        }

        /// <summary>
        /// The constructor is private, so only GetSystemUserUI creates this form.
        /// </summary>
        GetUserForm()
        {
            Button btnOk = new Button { Text = Resources.msgBoxOkButton, DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button btnCancel = new Button { Text = Resources.msgBoxCancelButton, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.AddRange(new Control[] { btnOk, btnCancel });
            lbUsers.Items.AddRange(UsersList.ToArray());
            // A double-click closes the form with OK even when no item is selected, and the result
            // is then null.
            lbUsers.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
            Controls.AddRange(new Control[] { lbUsers, buttons });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(300, 320);
            StartPosition = FormStartPosition.CenterParent;
            Text = Resources.usrDlgUsernameHint;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// The account picked, or null when cancelled.
        /// </summary>
        public static string GetSystemUserUI()
        {
            // SelectedItem is read before the using block disposes the form; the result is null
            // when the dialog is cancelled or nothing is selected.
            using (GetUserForm form = new GetUserForm())
                return form.ShowDialog() == DialogResult.OK ? form.lbUsers.SelectedItem as string : null;
        }
    }
}
