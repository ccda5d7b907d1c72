/*
 * Searches the open report viewer's pages for the typed text and moves the viewer to the first
 * line that matches. It reads and updates DocBrowser's shared page state and the viewer's list
 * directly. Find, or Enter, runs one step of the search each time, and Escape closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    /// <summary>
    /// Finds text (ignoring case) in the viewer's report, from the line after the selected one on
    /// through the following pages, and shows and selects the line found.
    /// </summary>
    public class FormSearchDialog : Form
    {
        readonly TextBox tbText = new TextBox { Location = new Point(8, 10), Size = new Size(260, 20) };

        public FormSearchDialog()
        {
            Button btnFind = new Button { Text = Resources.searchFindButtonText, Location = new Point(276, 8), Size = new Size(90, 24) };
            Button btnClose = new Button { Text = Resources.searchCancelButtonText, Location = new Point(372, 8), Size = new Size(90, 24) };
            btnFind.Click += (s, e) => FindNext(tbText.Text);
            btnClose.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { tbText, btnFind, btnClose });
            AcceptButton = btnFind;
            CancelButton = btnClose;
            ClientSize = new Size(470, 40);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Resources.searchFindButtonText;
            TopMost = true;
        }

        void FindNext(string text)
        {
            DocBrowserForm viewer = DocBrowserForm.Viewer;
            if (viewer == null || text.Length == 0)
                return;
            // The search starts at the line after the selected one, or at the first line when
            // nothing is selected. Earlier pages are never searched and the search does not wrap
            // around.
            int line = viewer.listView.SelectedIndices.Count > 0 ? viewer.listView.SelectedIndices[0] + 1 : 0;
            for (int page = DocBrowser.NomerEl; page < DocBrowser.arrStrRep.Count; page++, line = 0)
            {
                string[] lines = (string[])DocBrowser.arrStrRep[page];
                for (; line < lines.Length; line++)
                    if (lines[line].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        // The viewer reloads only when the match is on another page. NomerEl is
                        // updated first so that DocBrowser's state agrees with the page shown.
                        if (page != DocBrowser.NomerEl)
                        {
                            DocBrowser.NomerEl = page;
                            viewer.ShowString(lines);
                        }
                        viewer.listView.SelectedIndices.Clear();
                        viewer.listView.SelectedIndices.Add(line);
                        viewer.listView.EnsureVisible(line);
                        return;
                    }
            }
            // If nothing matches, the selection and the page stay as they were.
            MsgBox.Show("\"" + text + "\"" + Resources.notFound);
        }
    }
}
