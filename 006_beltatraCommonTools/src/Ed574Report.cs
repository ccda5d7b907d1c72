/*
 * Writes an ED574 as text to the given writer. It writes a title, the update mode, then one table
 * row per participant. The writer belongs to the caller.
 */
using System.IO;
using cos.Ufebs;
using obveza.Ufebs.Enums;
using beltatra.Common.Tools.Properties;

namespace beltatra.Common.Tools
{
    /// <summary>
    /// Report for ED574: the update mode and one table row per directory participant.
    /// </summary>
    internal class Ed574Report
    {
        private readonly ED574 _ed;
        private readonly StreamWriter _sw;

        public Ed574Report(ED574 ed, StreamWriter sw)
        {
            _ed = ed;
            _sw = sw;
        }

        public void Generate()
        {
            _sw.WriteLine(GenerateReports.GetEDDesc(DocTypes.ED574));
            GenerateReports.WriteTitleEsid(_ed, _sw);
            _sw.WriteLine();
            // DictionMode "1" selects the first mode's text; any other value, null included,
            // selects the second.
            _sw.WriteLine(Resource.beltatraCommLogED512DetailsLine1, _ed.DictionMode == "1"
                ? Resource.beltatraCommED512DictionaryUpdateMode1 : Resource.beltatraCommED512DictionaryUpdateMode2);
            _sw.WriteLine(Resource.beltatraCommED574TableCaption);
            // The dashes match the column widths: 10 for UIS, 11 for BIC, 5 for each yes/no. A
            // longer value is padded to nothing and shifts its row.
            _sw.WriteLine("|------------|-------------|-------|-------|------------------------------");
            // An empty participant list leaves only the caption and separator.
            foreach (CosCustomerInfo c in _ed.CosCustomerInfo)
                _sw.WriteLine("| {0,-10} | {1,-11} | {2,-5} | {3,-5} | {4}", c.UIS, c.SWIFTBIC,
                    c.Enabled501 ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo,
                    c.Enabled503 ? Resource.beltatraCommAnswerYes : Resource.beltatraCommAnswerNo, c.Name);
        }
    }
}
