/*
 * Abstracts a print dialog: callers set the document, printer settings and page options, then
 * ShowDialog returns the user's choice.
 */
using System.Drawing.Printing;
using System.Windows.Forms;

namespace obveza.Print {

    public interface IFormDialogWrapper {
        bool UseEXDialog { get; set; }

        PrintDocument Document { get; set; }
        bool AllowSomePages { get; set; }
        PrinterSettings PrinterSettings { get; set; }
        DialogResult ShowDialog();
    }
}
