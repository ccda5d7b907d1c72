/*
 * Prints a prepared report line by line in Courier New through a PrintDocument, either to the
 * printer or in a preview window. Print builds the document, optionally lets the user pick the
 * printer, then starts it. On each page event the reader, fitted once per run to the font height
 * and the page settings, draws its next sheet back through printForEvent.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace obveza.Print
{
    /// <summary>
    /// Prints or previews a prepared report in a fixed-pitch font, on the paper and in the
    /// orientation its header names.
    /// </summary>
    public class ReportPrinter : IEventStringPrinter
    {
        /// <summary>The printer dialog; a caller may put another in its place.</summary>
        public static IFormDialogWrapper Dialog { get; set; } = new PrintDialogWrapper();

        /// <summary>Icon of the preview window.</summary>
        public static Icon Icon { get; set; }

        readonly PrintDocument document = new PrintDocument();
        readonly PreparedReportReader reader;
        readonly Font font;

        /// <summary>
        /// Private: only Print creates instances.
        /// </summary>
        ReportPrinter(string reportFile)
        {
            reader = new PreparedReportReader(reportFile, ParseMode.pm_all, this);
            font = new Font("Courier New", reader.FontSize);
            document.DocumentName = Path.GetFileName(reportFile);
            document.DefaultPageSettings.Landscape = reader.Orientation == PageOrientation.po_land;
            PaperKind kind = reader.Media == PageFormat.pf_A3 ? PaperKind.A3 : PaperKind.A4;
            // The report's A3 or A4 is looked up in the printer's own paper list. If the printer
            // offers none of that kind, the default paper stays.
            PaperSize paper = document.PrinterSettings.PaperSizes.Cast<PaperSize>().FirstOrDefault(p => p.Kind == kind);
            if (paper != null)
                document.DefaultPageSettings.PaperSize = paper;
            // Every print run, the preview's included, makes the reader set itself up again from
            // the first page.
            document.BeginPrint += (s, e) => reader.stopPrinting();
            document.PrintPage += (s, e) =>
            {
                // Points, the unit in which the reader's area and the font height are measured.
                e.Graphics.PageUnit = GraphicsUnit.Point;
                if (reader.IsNeedInit)
                    reader.init(font.GetHeight(e.Graphics), e.PageSettings);
                e.HasMorePages = reader.printPageTo(e.Graphics);
            };
        }

        /// <summary>
        /// The reader calls this once per line, at the position it computed.
        /// </summary>
        public void printForEvent(Graphics graphics, float xPos, float yPos, string text)
        {
            graphics.DrawString(text, font, Brushes.Black, xPos, yPos);
        }

        /// <summary>
        /// With selectPrinter the user picks the printer first; cancelling there prints nothing.
        /// </summary>
        public static void Print(string reportFile, PrintMode mode, bool selectPrinter)
        {
            ReportPrinter rp = new ReportPrinter(reportFile);
            if (selectPrinter)
            {
                // The extended dialog is used when Isx64 is set, and choosing a page range is
                // turned off.
                Dialog.UseEXDialog = PrintConfig.Isx64;
                Dialog.AllowSomePages = false;
                Dialog.Document = rp.document;
                // Cancel returns before anything is printed or previewed.
                if (Dialog.ShowDialog() != DialogResult.OK)
                    return;
            }
            if (mode == PrintMode.pm_print)
                rp.document.Print();
            else
                using (ReportPreviewDialog preview = new ReportPreviewDialog { Document = rp.document })
                {
                    preview.SetIcon(Icon);
                    preview.ShowDialog();
                }
        }
    }

    public class PrintDialogWrapper : IFormDialogWrapper
    {
        readonly PrintDialog dialog = new PrintDialog();

        public bool UseEXDialog { get { return dialog.UseEXDialog; } set { dialog.UseEXDialog = value; } }
        public PrintDocument Document { get { return dialog.Document; } set { dialog.Document = value; } }
        public bool AllowSomePages { get { return dialog.AllowSomePages; } set { dialog.AllowSomePages = value; } }
        public PrinterSettings PrinterSettings { get { return dialog.PrinterSettings; } set { dialog.PrinterSettings = value; } }

        public DialogResult ShowDialog()
        {
            return dialog.ShowDialog();
        }
    }

    internal class ReportPreviewDialog : PrintPreviewDialog, IFormsMethods
    {
        public void SetIcon(Icon icon)
        {
            // A null icon keeps the dialog's default.
            if (icon != null)
                Icon = icon;
        }
    }
}
