/*
 * Lets the user attach ISO 20022 documents to a list view and view one of them as a report.
 * AddFile parses a picked file with the injected attributes parser, rejects it when the terminal
 * session number or format type is missing, and otherwise adds a row built by the base class.
 * ShowDoc takes the first selected row and decodes the Base64 text kept in its Tag. It writes that
 * text as a CDATA fragment into a randomly named temp file in Windows-1251, which the document
 * browser then opens.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using beltatra.Cfg.Helpers;
using beltatra.Common.Tools;
using beltatra.Common.UI;
using beltatra.Oper.Properties;

using obveza.Ufebs;
using obveza.Ufebs.Enums;
using obveza.Tools;

namespace beltatra.Oper.Controls
{
    /// <summary>
    /// Обработка элементов ListView. Вложения документов ISO20022 (на случай, если есть ресурсные документы)
    /// </summary>
    class Iso20022ListView : EdAttachmentListView
    {
        /// <summary>
        /// Set once in the constructor; AddFile hands it to IsoDocument.Parse for every file.
        /// </summary>
        private readonly Iso20022AttributesParser _isoAttributesParser;

        /// <summary>
        /// Конструктор
        /// </summary>
        public Iso20022ListView(
            ListView docsList, 
            Iso20022AttributesParser isoAttributesParser, 
            DocTypes docType, 
            String errorTitle, 
            Int64 maxSize, 
            Int64 maxCount)
            : base(docsList, docType, errorTitle, maxSize, maxCount)
        {
            _isoAttributesParser = isoAttributesParser;
        }

        /// <summary>
        /// Добавление файла в список
        /// </summary>
        protected override bool AddFile(string filename)
        {
            try
            {
                var isoDocument = IsoDocument.Parse(_isoAttributesParser, filename);
                if (!CheckDocRequisites(filename, isoDocument.terminalSessionNum, isoDocument.formatType))
                    return false;

                _docsListView.Items.Add(GetListViewItem(isoDocument.terminalSessionNum, isoDocument.formatType, isoDocument.docISO));
                return true;
            }
            catch (Exception ex)
            {
                // After the error box the method falls through to the final return true, so the
                // caller gets the same result as after a successful add.
                ErrorBox.Show(ex, true);
            }

            return true;
        }

        protected bool CheckDocRequisites(String filename, String terminalSessionNumber, String formatType)
        {
            // Both values are required. If either is null or empty, the file name and the two
            // values go into the resource message, and the result of ShowMessageBox becomes the
            // result of the check.
            if (String.IsNullOrEmpty(terminalSessionNumber) || String.IsNullOrEmpty(formatType))
            {
                var resMessage = string.Format(Resources.edIsoParametersRequired, Path.GetFileName(filename), terminalSessionNumber, formatType);
                return ShowMessageBox(resMessage);
            }

            return true;
        }

        /// <summary>
        /// Просмотр ISO20022 как обычного документа
        /// </summary>
        public virtual void ShowDoc(bool deleteFile = false)
        {
            if (_docsListView.SelectedIndices.Count == 0)
                return;

            ListViewItem item = _docsListView.Items[_docsListView.SelectedIndices[0]];
            // A random name in the shared temp folder gives each view its own file; with
            // deleteFile set, that file is removed after ShowReport returns.
            var filePath = Path.Combine(Cfg.Helpers.Directories.Common.Tmp, Path.GetRandomFileName());
            using (FileStream outStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (StreamWriter sw = new StreamWriter(outStream, _win1251))
            {
                GenerateReports.GenerateTitle(sw, _docType);

                // The fragment id is the text of the row's second column.
                sw.WriteLine("<fragment id=\"{0}\" amount=\"1\">", item.SubItems[1].Text);

                sw.WriteLine("<![CDATA[");
                try
                {
                    var sourceData = (string)item.Tag;
                    // The Tag holds the file content as Base64. It is decoded once to detect the
                    // encoding from the bytes, and again to turn the same bytes into text with
                    // that encoding.
                    var encoding = BaseDocInquirer.GetStreamEncoding(new MemoryStream(Convert.FromBase64String(sourceData)));
                    var imageData = encoding.GetString(Convert.FromBase64String(sourceData));
                    WriteLines(sw, "", 200, "{0}", imageData);
                }
                catch (Exception ex)
                {
                    // A decoding failure is written into the report in place of the content, so
                    // the fragment is still closed and the report still opens.
                    sw.WriteLine("Ошибка отображения содержимого: " + ex);
                }

                // Closes the fragment and the data and report elements around it.
                sw.WriteLine("]]></fragment></data></report>");
            }

            DocBrowser.ShowReport(filePath, true, false);
            if (deleteFile)
                File.Delete(filePath);
        }

        /// <summary>
        /// Разбиение на строки для важных данных
        /// </summary>
        static void WriteLines(StreamWriter sw, string strTitle, int lineLength, string frmtText, params object[] args)
        {
            string text = String.Format(frmtText, args);

            // Every output line gets either the title or padding of title length plus one spaces.
            // With the empty title and length 200 that ShowDoc passes, nTitleLength is 1 and
            // pieces of 199 are requested; the first piece gets no prefix and each later one gets
            // one space.
            int nTitleLength = strTitle.Length + 1;
            string strPad = new string(' ', nTitleLength);
            int nLength = lineLength - nTitleLength;

            string[] strTemp = GenerateReportsHelper.StrSplit200(text, nLength);

            for (int i = 0; i < strTemp.Length; ++i)
                sw.WriteLine((i == 0 ? strTitle : strPad) + strTemp[i]);
        }

        protected static readonly Encoding _win1251 = Encoding.GetEncoding(1251);
    }
}
