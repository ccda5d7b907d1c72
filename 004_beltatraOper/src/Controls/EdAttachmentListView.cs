using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using beltatra.Common.UI;
using beltatra.Oper.Properties;

using obveza.Ufebs.Enums;

namespace beltatra.Oper.Controls
{
    /// <summary>
    /// The messages a container document carries, shown in a list view: one row per message with
    /// the terminal session number and the format type; the Tag holds the message. Files are added
    /// from disk within the size and count limits (0: no limit).
    /// </summary>
    internal abstract class EdAttachmentListView
    {
        protected ListView _docsListView;
        protected DocTypes _docType;
        private readonly string _errorTitle;
        private readonly long _maxSize;
        private readonly long _maxCount;

        protected EdAttachmentListView(ListView docsListView, DocTypes docType, string errorTitle, long maxSize, long maxCount)
        {
            _docsListView = docsListView;
            _docType = docType;
            _errorTitle = errorTitle;
            _maxSize = maxSize;
            _maxCount = maxCount;
        }

        /// <summary>
        /// Adds one file as a row; false stops adding the files chosen after it.
        /// </summary>
        protected abstract bool AddFile(string filename);

        /// <summary>The size a message counts with against the size limit.</summary>
        protected virtual long ItemSize(string document)
        {
            return Convert.FromBase64String(document).Length;
        }

        public ListViewItem GetListViewItem(string terminalSessionNum, string formatType, string document)
        {
            return new ListViewItem(new[] { terminalSessionNum, formatType }) { Tag = document };
        }

        public void AddFilesFromFilesystem()
        {
            OpenFileDialog ofd = LocalizedOpenFileDialog.Create();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() != DialogResult.OK)
                return;
            foreach (string file in ofd.FileNames)
            {
                if (!CheckLimits(new FileInfo(file).Length) || !AddFile(file))
                    break;
            }
        }

        /// <summary>
        /// False, after telling the user, when one more file of this size would break a limit.
        /// </summary>
        protected bool CheckLimits(long fileSize)
        {
            if (_maxCount > 0 && _docsListView.Items.Count >= _maxCount)
                return ShowMessageBox(string.Format(Resources.edMaxCountExceeded, _maxCount, _docType));
            long size = fileSize + _docsListView.Items.Cast<ListViewItem>().Sum(i => ItemSize((string)i.Tag));
            if (_maxSize > 0 && size > _maxSize)
                return ShowMessageBox(string.Format(Resources.edMaxSizeExceeded, size, _maxSize, _docType));
            return true;
        }

        /// <summary>
        /// Shows the text as a warning; always false, so a check can return its result.
        /// </summary>
        protected bool ShowMessageBox(string text)
        {
            MsgBox.Show(text, _errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        public void RemoveFirstSelectedItem()
        {
            if (_docsListView.SelectedItems.Count > 0)
                _docsListView.Items.Remove(_docsListView.SelectedItems[0]);
        }
    }
}
