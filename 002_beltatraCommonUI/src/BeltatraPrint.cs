using System;
using obveza.Print;

namespace beltatra.Common.UI
{
    /// <summary>
    /// Prints or previews a prepared report; selectPrinter lets the user pick the printer first.
    /// A failure is shown and logged.
    /// </summary>
    public static class BeltatraPrint
    {
        public static void preview(string reportFile, bool selectPrinter)
        {
            Run(reportFile, PrintMode.pm_preview, selectPrinter);
        }

        public static void print(string reportFile, bool selectPrinter)
        {
            Run(reportFile, PrintMode.pm_print, selectPrinter);
        }

        static void Run(string reportFile, PrintMode mode, bool selectPrinter)
        {
            try
            {
                ReportPrinter.Icon = beltatraRes.TitleIcon;
                ReportPrinter.Print(reportFile, mode, selectPrinter);
            }
            catch (Exception ex)
            {
                ErrorBox.Show(ex, true);
            }
        }
    }
}
