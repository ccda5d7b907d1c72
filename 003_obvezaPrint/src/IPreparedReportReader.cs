/*
 * Contract for drawing a prepared report page by page onto Graphics, after init with a font height
 * and page settings.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace obveza.Print
{
    public interface IPreparedReportReader
    {
        int LinesPerPage { get; }
        bool IsNeedInit { get; }

        void init(float fontHeight, PageSettings pageSettings);
        void stopPrinting();
        bool printPageTo(Graphics graphics);
    }

}
