using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace obveza.Print
{
    /// <summary>
    /// A prepared report, the XML the report generator writes: page parameters in
    /// report/header/parameters, the text in CDATA blocks under report/data (alone or inside
    /// fragment elements). "$newPage" in the text starts a new page.
    /// </summary>
    public class PreparedReportReader : IPreparedReportReader
    {
        public PageFormat Media { get; private set; } = PageFormat.pf_A4;
        public PageOrientation Orientation { get; private set; } = PageOrientation.po_port;
        public float FontSize { get; private set; } = 10;
        /// <summary>Left, top, right and bottom margins in millimetres.</summary>
        public int[] Margins { get; } = { 20, 10, 10, 10 };
        public List<string[]> Pages { get; } = new List<string[]>();

        readonly IEventStringPrinter printer;
        RectangleF area;
        float lineHeight;
        int page, line;

        public PreparedReportReader(string reportFile, ParseMode mode, IEventStringPrinter printer = null)
        {
            this.printer = printer;
            XElement report = XDocument.Load(reportFile).Root;
            if (mode != ParseMode.pm_data)
                foreach (XElement p in report.Elements("header").Elements("parameters").Elements())
                    ReadParameter(p.Name.LocalName, p.Value.Trim());
            if (mode != ParseMode.pm_header)
                foreach (XCData text in report.Elements("data").DescendantNodes().OfType<XCData>())
                    foreach (string part in text.Value.Split(new[] { "$newPage" }, StringSplitOptions.None))
                    {
                        string body = part.Trim('\r', '\n');
                        if (body.Length > 0)
                            Pages.Add(body.Replace("\r", "").Split('\n'));
                    }
        }

        void ReadParameter(string name, string value)
        {
            int margin = Array.IndexOf(new[] { "left", "top", "right", "bottom" }, name);
            if (margin >= 0)
                Margins[margin] = int.Parse(value, CultureInfo.InvariantCulture);
            else if (name == "media")
                Media = value == "A3" ? PageFormat.pf_A3 : PageFormat.pf_A4;
            else if (name == "orientation")
                Orientation = value == "land" ? PageOrientation.po_land : PageOrientation.po_port;
            else if (name == "fontsize")
                FontSize = float.Parse(value, CultureInfo.InvariantCulture);
        }

        public int LinesPerPage { get; private set; }

        public bool IsNeedInit { get; private set; } = true;

        /// <summary>
        /// Fits the lines into the page less the report's margins and starts from the first page.
        /// The area is in points, the unit ReportPrinter draws in (Mono draws text in points whatever
        /// the unit), and comes from the paper: Mono's Bounds already leave out the page margins.
        /// </summary>
        public void init(float fontHeight, PageSettings pageSettings)
        {
            const float mm = 72f / 25.4f, pt = 72f / 100f;
            PaperSize p = pageSettings.PaperSize;
            SizeF b = pageSettings.Landscape ? new SizeF(p.Height * pt, p.Width * pt) : new SizeF(p.Width * pt, p.Height * pt);
            area = RectangleF.FromLTRB(Margins[0] * mm, Margins[1] * mm, b.Width - Margins[2] * mm, b.Height - Margins[3] * mm);
            lineHeight = fontHeight;
            LinesPerPage = Math.Max(1, (int)(area.Height / fontHeight));
            page = line = 0;
            IsNeedInit = false;
        }

        public void stopPrinting()
        {
            IsNeedInit = true;
        }

        /// <summary>
        /// A report page longer than a sheet goes on over the next sheets. Returns whether more
        /// sheets follow.
        /// </summary>
        public bool printPageTo(Graphics graphics)
        {
            if (page < Pages.Count)
            {
                string[] lines = Pages[page];
                int n = Math.Min(LinesPerPage, lines.Length - line);
                for (int i = 0; i < n; i++)
                    printer.printForEvent(graphics, area.Left, area.Top + i * lineHeight, lines[line + i]);
                line += n;
                if (line >= lines.Length)
                {
                    page++;
                    line = 0;
                }
            }
            IsNeedInit = page >= Pages.Count;
            return !IsNeedInit;
        }
    }
}
