using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using obveza.Print;
using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Usr;

namespace beltatra.Common.UI
{
    /// <summary>
    /// The report viewer's state and entry points. A report (the XML GenerateReports writes) is
    /// read into pages (arrStrRep, string[] each); the one viewer window (DocBrowserForm.Viewer)
    /// shows page NomerEl.
    /// </summary>
    public static class DocBrowser
    {
        public static string MaximalString = string.Empty;
        public static string strRepName;
        public static ArrayList arrStrRep = new ArrayList();
        /// <summary>The document a report was made from; the viewer lays it out again as table or detail.</summary>
        public static Stream streamInData;
        public static int NomerEl;
        public static int arrCount;
        /// <summary>True when the report was made from a document, so its layout can be switched.</summary>
        public static bool frg;
        /// <summary>Off: nothing asks for the preview, which shows an empty page under Mono.</summary>
        public static bool PrintWithPreview;

        static readonly List<string> tmpFiles = new List<string>();

        /// <summary>
        /// Makes the report of a document (its XML) in the layout the viewer (or else the user's
        /// option) asks for, then shows it like ShowReport.
        /// </summary>
        public static void ShowStream(Stream data, bool show, bool modal)
        {
            bool table = DocBrowserForm.Viewer != null ? DocBrowserForm.Table
                : Convert.ToBoolean(BeltatraUsr.Options.Get("DocBrowser", "TableView", "false"));
            string report = NewTmpFile();
            data.Position = 0;
            GenerateReports.TransformStream(data, report, table);
            Load(report, data, show, modal);
        }

        /// <summary>
        /// Reads the report into pages from the first one. The viewer, if open, shows it; show
        /// opens the viewer when it is not (modal: until it closes).
        /// </summary>
        public static void ShowReport(string path, bool show, bool modal)
        {
            Load(path, null, show, modal);
        }

        static void Load(string path, Stream source, bool show, bool modal)
        {
            if (streamInData != null && streamInData != source)
                streamInData.Close();
            streamInData = source;
            frg = source != null;
            arrStrRep = ReadReport(path, out MaximalString);
            arrCount = arrStrRep.Count;
            NomerEl = 0;
            strRepName = path;
            if (DocBrowserForm.Viewer == null)
            {
                if (!show)
                    return;
                DocBrowserForm.Viewer = new DocBrowserForm();
            }
            DocBrowserForm viewer = DocBrowserForm.Viewer;
            viewer.ShowString(arrCount > 0 ? (string[])arrStrRep[0] : new string[0]);
            if (show && modal && !viewer.Visible)
                viewer.ShowDialog();
            else if (show)
            {
                viewer.Show();
                viewer.Activate();
            }
        }

        internal static ArrayList ReadReport(string path, out string maximalString)
        {
            List<string[]> pages = new PreparedReportReader(path, ParseMode.pm_data).Pages;
            maximalString = pages.SelectMany(p => p).Aggregate(string.Empty, (max, s) => s.Length > max.Length ? s : max);
            return new ArrayList(pages);
        }

        internal static string NewTmpFile()
        {
            string file = Path.Combine(Directories.Common.Tmp, Path.GetRandomFileName());
            tmpFiles.Add(file);
            return file;
        }

        /// <summary>
        /// Writes the pages as plain text, a form feed between pages.
        /// </summary>
        public static void SaveArrReports(string fileName, ArrayList reports)
        {
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.GetEncoding(1251)))
                for (int i = 0; i < reports.Count; i++)
                {
                    if (i > 0)
                        sw.Write('\f');
                    foreach (string line in (string[])reports[i])
                        sw.WriteLine(line);
                }
        }

        public static void FreeMemory()
        {
            arrStrRep = new ArrayList();
            arrCount = NomerEl = 0;
            MaximalString = string.Empty;
            strRepName = null;
            frg = false;
        }

        /// <summary>
        /// Deletes the reports the viewer made itself; a report file given to ShowReport stays.
        /// </summary>
        public static void DelAllTmpFile()
        {
            foreach (string file in tmpFiles)
                File.Delete(file);
            tmpFiles.Clear();
        }
    }
}
