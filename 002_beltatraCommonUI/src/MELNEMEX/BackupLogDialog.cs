/*
 * Collects the settings of a journal backup: a target folder (typed or picked in a folder
 * browser), a cut-off date and a flag to clear the archived folders. The caller fills and reads
 * them through the properties. The two Enabled properties let it lock the date or the check box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using beltatra.Common.UI;
using beltatra.Common.UI.Properties;

namespace beltatra.MELNEMEX
{
    /// <summary>
    /// Where the journal backup goes, up to which date, and whether the archived folders are cleared.
    /// </summary>
    public class BackupLogDialog : GradientDialog
    {
        private readonly TextBox tbDir = new TextBox { Width = 300 };
        private readonly DateTimePicker dtpDate = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly CheckBox chClear = new CheckBox { Text = Resources.backupClear, AutoSize = true };

        public BackupLogDialog()
        {
            Caption = Resources.backupCaption;
            AssignAcceptButton = true;
            AssignCancelButton = true;
            ClientSize = new Size(480, 200);
            var btnBrowse = new Button { Text = "...", Width = 30 };
            btnBrowse.Click += (s, e) =>
            {
                // The browser opens at the folder already typed, and only OK replaces the text.
                // The browser is disposed either way.
                using (var dlg = new FolderBrowserDialog { SelectedPath = tbDir.Text })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        tbDir.Text = dlg.SelectedPath;
            };
            // The three columns fill row by row: label, path, browse button; label, date, empty
            // cell; empty cell, check box. This puts the check box under the inputs.
            var fields = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, Padding = new Padding(8, 48, 8, 8) };
            fields.Controls.AddRange(new Control[] { new Label { Text = Resources.backupDir, AutoSize = true }, tbDir, btnBrowse,
                new Label { Text = Resources.backupDate, AutoSize = true }, dtpDate, new Label(), new Label(), chClear });
            Controls.Add(fields);
            fields.SendToBack();
        }

        public string Dir { get { return tbDir.Text; } set { tbDir.Text = value; } }
        /// <summary>
        /// Only the day is returned; the picker's time of day is dropped.
        /// </summary>
        public DateTime Date { get { return dtpDate.Value.Date; } set { dtpDate.Value = value; } }
        public bool DatesEnabled { get { return dtpDate.Enabled; } set { dtpDate.Enabled = value; } }
        public bool DoClear { get { return chClear.Checked; } set { chClear.Checked = value; } }
        public bool DoClearEnabled { get { return chClear.Enabled; } set { chClear.Enabled = value; } }
    }
}
