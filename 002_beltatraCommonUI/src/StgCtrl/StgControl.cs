/*
 * Shows a storage's records as a sortable, filterable list and turns the selected ones into a
 * report to view, save or print. Setting Storage builds the columns and the filter field list from
 * the column names, subscribes to the storage's events and loads. Every later change of filter,
 * sort, activity or data goes through Reload, which queries the storage, sorts in memory and keeps
 * the selection by key. Tool bar actions run through Run, and the options methods persist widths,
 * filter-row filter and sort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using obveza.Tools;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.UI.FilterTools;
using beltatra.Common.UI.Properties;
using beltatra.Stg;
using beltatra.Stg.defs;
using beltatra.Usr;

namespace beltatra.Common.UI.StgCtrl
{
    /// <summary>
    /// Handlers get the storage and the key of one record. The before-delete handler's answer
    /// decides whether that record is deleted.
    /// </summary>
    public delegate void OnPrintHandler(IStorageForGui stg, string key);
    public delegate void OnDeleteHandler(IStorageForGui stg, string key);
    public delegate bool OnBeforeDeleteHandler(IStorageForGui stg, string key);

    /// <summary>
    /// The list of a storage's records, one column per storage column. It is filtered by
    /// SetFilter or by the filter row of its tool bar (field, from, to; an empty "from" clears it),
    /// sorted by a click on a column header (again: the other way), and follows the storage's
    /// changes while IsActive. View, save and print make the report of the selected records;
    /// delete asks BeforeDeleteRecord and leaves the deleting to DeleteRecord.
    /// </summary>
    public class StgControl : UserControl
    {
        public delegate void DataLoadedEventHandler(object sender);

        public event EventHandler SelectedRecordsChanged;
        public event OnPrintHandler PrintRecord;
        public event OnDeleteHandler DeleteRecord;
        public event OnBeforeDeleteHandler BeforeDeleteRecord;
        /// <summary>
        /// Raised at the end of every Reload that has a storage, after the selection is restored.
        /// </summary>
        public event DataLoadedEventHandler OnDataLoaded;

        readonly ToolStrip toolBar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        readonly ToolStripButton btnView = new ToolStripButton(Resources.stgCntrlView);
        readonly ToolStripButton btnSave = new ToolStripButton(Resources.uiSave);
        readonly ToolStripButton btnPrint = new ToolStripButton(Resources.stgCntrlPrint);
        readonly ToolStripButton btnDelete = new ToolStripButton(Resources.stgCntrlDelete);
        readonly FlowLayoutPanel filterRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        /// <summary>
        /// A drop-down list, so the filter field can only be one of the storage's column names.
        /// </summary>
        readonly ComboBox cbField = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        readonly TextBox tbMin = new TextBox { Width = 80 }, tbMax = new TextBox { Width = 80 };
        readonly DoubleBufferedListView listView = new DoubleBufferedListView
        {
            Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false
        };

        /// <summary>
        /// filter is what Reload passes to storage.Find. filterRecord is kept only when that filter
        /// came from the filter row, and only it is stored in the options.
        /// </summary>
        IStorageForGui storage;
        FilterAttributes filter;
        FilterRecord filterRecord;
        /// <summary>
        /// sortColumn is the clicked list column, while sort.OrderBy is the attribute it sorts by;
        /// the two differ for EDType.
        /// </summary>
        string sortColumn;
        SortState sort;
        bool isActive = true, toolBarVisible = true;

        public StgControl()
        {
            toolBar.Items.AddRange(new ToolStripItem[] { btnView, btnSave, btnPrint, btnDelete });
            // Every tool bar action runs through Run, so an exception ends in an error box instead
            // of leaving the event handler.
            toolBar.ItemClicked += (s, e) => Run(() =>
            {
                if (e.ClickedItem == btnView) ShowDoc();
                else if (e.ClickedItem == btnSave) SaveSelected();
                else if (e.ClickedItem == btnPrint) PrintDoc();
                else if (e.ClickedItem == btnDelete) DeleteSelected();
            });
            Button btnFilter = new Button { Text = Resources.stgCntrlFilter, AutoSize = true };
            // An empty field or an empty "from" clears the filter. "To" may stay empty and is
            // passed on as it is.
            btnFilter.Click += (s, e) => Run(() => SetFilterRecord(cbField.Text.Length == 0 || tbMin.Text.Length == 0 ? null
                : new FilterRecord(TypeOf(cbField.Text), cbField.Text, tbMin.Text, tbMax.Text)));
            filterRow.Controls.AddRange(new Control[] { cbField, tbMin, tbMax, btnFilter });
            listView.SetDoubleBuffered();
            // A click on the column that already sorts ascending turns it descending; any other
            // click sorts ascending. Example: EDDate ascending, click EDDate gives descending,
            // click again gives ascending, click EDNo gives EDNo ascending.
            listView.ColumnClick += (s, e) => SortBy(listView.Columns[e.Column].Name, sortColumn == listView.Columns[e.Column].Name
                && sort.SortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
            listView.SelectedIndexChanged += (s, e) => SelectedRecordsChanged?.Invoke(this, e);
            listView.DoubleClick += (s, e) => { if (ViewEnabled) Run(ShowDoc); };
            // The tip lists every column as "header: value" for the hovered item, one per line.
            listView.ItemMouseHover += (s, e) => WinToolTip.ShowTip(Cursor.Position, string.Join(Environment.NewLine,
                listView.Columns.Cast<ColumnHeader>().Select(c => c.Text + ": " + e.Item.SubItems[c.Index].Text)));
            listView.MouseLeave += (s, e) => WinToolTip.HideTip();
            // The filling list is added first and the top-docked bars after it. Docking therefore
            // puts the tool bar at the top, the filter row below it and the list in the rest.
            Controls.Add(listView);
            Controls.Add(filterRow);
            Controls.Add(toolBar);
        }

        /// <summary>
        /// The row tips belong to the form that shows the list. Mono leaves the column headers
        /// hidden when the list got its window before it was shown (MasterDetailControl creates it
        /// early); setting the header style again shows them.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && FindForm() != null)
                WinToolTip.SetOwner(FindForm());
            listView.HeaderStyle = ColumnHeaderStyle.None;
            listView.HeaderStyle = ColumnHeaderStyle.Clickable;
        }

        public bool IsActive
        {
            get { return isActive; }
            // Becoming active reloads at once, catching up on storage changes that were ignored
            // while inactive.
            set { isActive = value; if (value) Reload(); }
        }

        public bool DelEnabled { get { return btnDelete.Enabled; } set { btnDelete.Enabled = value; } }
        public bool ViewEnabled { get { return btnView.Enabled; } set { btnView.Enabled = value; } }
        public bool SaveEnabled { get { return btnSave.Enabled; } set { btnSave.Enabled = value; } }
        public bool PrintEnabled { get { return btnPrint.Enabled; } set { btnPrint.Enabled = value; } }
        public bool ToolBarVisible { get { return toolBarVisible; } set { toolBar.Visible = filterRow.Visible = toolBarVisible = value; } }

        public IStorageForGui Storage
        {
            get { return storage; }
            set
            {
                // The old storage's handlers are removed first, or its changes would keep
                // reloading this list.
                if (storage != null)
                {
                    storage.OnChanged -= Storage_OnChanged;
                    storage.OnInserted -= Storage_OnInserted;
                }
                storage = value;
                // Filter and sort refer to columns of the old storage, so they are reset.
                // ApplyOptionsControl has to run after Storage is set, or this reset undoes it.
                filter = null;
                filterRecord = null;
                sort = null;
                sortColumn = null;
                listView.Columns.Clear();
                cbField.Items.Clear();
                if (storage != null)
                {
                    foreach (string column in storage.ColumnNames)
                    {
                        // Column key and text are both the storage column name, which SortBy gets
                        // back through Columns[...].Name.
                        listView.Columns.Add(column, column, 100);
                        cbField.Items.Add(column);
                    }
                    storage.OnChanged += Storage_OnChanged;
                    storage.OnInserted += Storage_OnInserted;
                }
                Reload();
            }
        }

        public string[] SelectedKeys
        {
            // Tag holds the ObjKeyStg set in Reload. Setting selects exactly the items whose keys
            // are listed; null clears the selection, and unknown keys are ignored.
            get { return listView.SelectedItems.Cast<ListViewItem>().Select(i => ((ObjKeyStg)i.Tag).Key).ToArray(); }
            set
            {
                foreach (ListViewItem item in listView.Items)
                    item.Selected = value != null && value.Contains(((ObjKeyStg)item.Tag).Key);
            }
        }

        public void SetFilter(FilterAttributes filterAttributes)
        {
            // A filter set from outside drops filterRecord, so it is not written to the options.
            filterRecord = null;
            filter = filterAttributes;
            Reload();
        }

        void SetFilterRecord(FilterRecord record)
        {
            // For a null record, filter stays null and ?. skips the whole Add call along with its
            // arguments, so record is never read. The field type goes from FieldType to
            // AttributeType by member name. A name that AttributeType lacks makes Enum.Parse
            // throw.
            filter = record == null ? null : new FilterAttributes();
            filter?.Add(StorageAttributes.GetAttribute(record.FieldName),
                (AttributeType)Enum.Parse(typeof(AttributeType), record.Type.ToString()),
                new Filter(record.minValue.ToString(), record.maxValue.ToString()));
            filterRecord = record;
            Reload();
        }

        /// <summary>
        /// Date and Time sort by EDDate and Timestamp; another column sorts only when
        /// StorageAttributes has a property of its name (EDType: DocType).
        /// </summary>
        void SortBy(string column, SortOrder order)
        {
            string orderBy = column == "EDType" ? "DocType" : column;
            FieldType type = TypeOf(column);
            // An unsortable column returns before anything changes, so the previous sort and list
            // stay as they were.
            if (type != FieldType.Date && type != FieldType.Time && TypeDescriptor.GetProperties(typeof(StorageAttributes)).Find(orderBy, true) == null)
                return;
            sort = new SortState { OrderBy = orderBy, FieldType = type, SortOrder = order };
            sortColumn = column;
            Reload();
        }

        static FieldType TypeOf(string column)
        {
            switch (column)
            {
                case "EDType": return FieldType.ED;
                case "EDNo": return FieldType.Int;
                case "EDDate": return FieldType.Date;
                case "Timestamp": return FieldType.Time;
                case "State": return FieldType.State;
                case "Source": return FieldType.Source;
                case "Control": return FieldType.Control;
                case "UserName": return FieldType.User;
                default: return FieldType.String;
            }
        }

        void Storage_OnChanged(object sender, NotifyEventArgs e)
        {
            Storage_OnInserted();
        }

        void Storage_OnInserted()
        {
            // Events are ignored while inactive or after disposal; setting IsActive to true
            // reloads later.
            if (!isActive || IsDisposed)
                return;
            // Storage events may arrive on another thread. BeginInvoke queues the reload on the UI
            // thread without waiting for it.
            if (InvokeRequired)
                BeginInvoke((System.Action)Reload);
            else
                Reload();
        }

        void Reload()
        {
            // The selection is taken by key before the items are cleared and restored afterwards.
            // Records that are gone drop out of it.
            string[] selected = SelectedKeys;
            listView.BeginUpdate();
            listView.Items.Clear();
            if (storage == null)
            {
                listView.EndUpdate();
                return;
            }
            string[] columns = storage.ColumnNames.ToArray();
            // Each key the filter finds costs one SelectAttributes call to fetch that row's
            // values.
            List<KeyValuePair<string, StorageAttributes>> rows = storage.Find(filter).Select(key =>
            {
                storage.SelectAttributes(key, out StorageAttributes attributes);
                return new KeyValuePair<string, StorageAttributes>(key, attributes);
            }).ToList();
            if (sort != null)
                rows.Sort((x, y) => (sort.SortOrder == SortOrder.Descending ? -1 : 1) * sort.SortDelegate(x.Value, y.Value));
            // Cells follow storage.ColumnNames, the order the columns were created in, so cell i
            // belongs to column i.
            listView.AddRangeTrue(rows.Select(r => new ListViewItem(columns.Select(c => r.Value[StorageAttributes.GetAttribute(c)]).ToArray())
            {
                Tag = new ObjKeyStg(r.Key, storage)
            }).ToArray());
            SelectedKeys = selected;
            OnDataLoaded?.Invoke(this);
        }

        /// <summary>
        /// One record is shown from its document, so the viewer can switch its layout; a part of a
        /// split document only when its set of parts checks out (PartsHandler warns otherwise).
        /// </summary>
        public void ShowDoc()
        {
            string[] keys = SelectedKeys;
            if (keys.Length == 0)
                return;
            if (keys.Length > 1)
                DocBrowser.ShowReport(MakeReport(keys, DocBrowser.NewTmpFile()), true, false);
            else if (new PartialEdDescriptor(storage, keys[0]).PartId.Length == 0 || PartsHandler.GetAllParts(storage, keys[0], false).Length > 0)
            {
                storage.Select(keys[0], out byte[] data, out StorageAttributes attributes);
                DocBrowser.ShowStream(new MemoryStream(data), true, false);
            }
        }

        /// <summary>
        /// Saves the report of the selected records as plain text.
        /// </summary>
        public void SavePrintingForm(string fileName)
        {
            // The report goes to a randomly named temporary file, is read back and written to
            // fileName as text. The temporary file is deleted even when a step fails.
            string report = Path.Combine(Directories.Common.Tmp, Path.GetRandomFileName());
            try
            {
                // MakeReport throws when nothing is selected.
                DocBrowser.SaveArrReports(fileName, DocBrowser.ReadReport(MakeReport(SelectedKeys, report), out string longest));
            }
            finally
            {
                File.Delete(report);
            }
        }

        /// <summary>
        /// Prints (or previews, per DocBrowser.PrintWithPreview) the report of the selected records,
        /// then raises PrintRecord for each.
        /// </summary>
        public void PrintDoc()
        {
            string[] keys = SelectedKeys;
            if (keys.Length == 0)
                return;
            string report = Path.Combine(Directories.Common.Tmp, Path.GetRandomFileName());
            try
            {
                MakeReport(keys, report);
                if (DocBrowser.PrintWithPreview)
                    BeltatraPrint.preview(report, true);
                else
                    BeltatraPrint.print(report, true);
            }
            finally
            {
                File.Delete(report);
            }
            // PrintRecord is raised only after printing or preview has returned and the temporary
            // file is deleted. An exception before this point skips it for every key.
            foreach (string key in keys)
                PrintRecord?.Invoke(storage, key);
        }

        string MakeReport(string[] keys, string report)
        {
            // No keys, or a generator that reports failure, raise an application error with a
            // warning text. The path is returned so calls can be chained.
            if (keys.Length == 0 || !GenerateReports.GenRepSelectDoc(keys, storage, report))
                throw new ObvezaApplicationException(Resources.stgCntrlNoReportWarning);
            return report;
        }

        void SaveSelected()
        {
            SaveFileDialog sfd = LocalizedSaveFileDialog.Create();
            if (SelectedKeys.Length == 0 || sfd.ShowDialog(this) != DialogResult.OK)
                return;
            // Under Mono an existing file is confirmed here; Cancel leaves it untouched.
            if (RuntimeChecker.IsRunningOnMono() && File.Exists(sfd.FileName) &&
                MsgBox.Show(this, string.Format(Resources.stgCntrlOverwriteFileQuestion, sfd.FileName), Resources.uiSave,
                    MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                return;
            SavePrintingForm(sfd.FileName);
        }

        void DeleteSelected()
        {
            // With no BeforeDeleteRecord handler, every selected record goes to DeleteRecord;
            // otherwise a false answer skips that record. One reload follows the whole loop.
            foreach (string key in SelectedKeys)
                if (BeforeDeleteRecord == null || BeforeDeleteRecord(storage, key))
                    DeleteRecord?.Invoke(storage, key);
            Reload();
        }

        static void Run(System.Action action)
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

        public void ApplyOptionsControl(string section, string prefix)
        {
            UserOptions options = BeltatraUsr.Options;
            // Each option key is the prefix followed by Columns, Filter or Sort, read in the given
            // section.
            string widths = options.Get(section, prefix + "Columns");
            if (!string.IsNullOrEmpty(widths))
                foreach (var w in UserOptions.ParseParamString(widths).Zip(listView.Columns.Cast<ColumnHeader>(), (width, column) => new { width, column }))
                    w.column.Width = w.width;
            string filterText = options.Get(section, prefix + "Filter");
            if (!string.IsNullOrEmpty(filterText))
                SetFilterRecord(new FilterRecord(filterText));
            string[] sortText = options.Get(section, prefix + "Sort", "").Split(';');
            // Sort is stored as column;order, for example EDDate;Descending. Any other number of
            // parts is ignored.
            if (sortText.Length == 2)
                SortBy(sortText[0], (SortOrder)Enum.Parse(typeof(SortOrder), sortText[1]));
        }

        public void StoreOptionsControl(string section, string prefix)
        {
            UserOptions options = BeltatraUsr.Options;
            options.Set(section, prefix + "Columns", UserOptions.MergeParamString(listView.Columns.Cast<ColumnHeader>().Select(c => c.Width).ToArray()));
            options.Set(section, prefix + "Filter", filterRecord?.ToString());
            // The clicked column is stored, not the attribute it sorts by, so SortBy maps EDType
            // again on restore. No sort stores null.
            options.Set(section, prefix + "Sort", sort == null ? null : sortColumn + ";" + sort.SortOrder);
        }
    }
}
