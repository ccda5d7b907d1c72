using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace beltatra.Common.Tools
{
    /// <summary>
    /// Text layout helpers for the plain-text reports.
    /// </summary>
    public static class GenerateReportsHelper
    {
        /// <summary>
        /// Cuts the text into pieces of at most width characters; "" gives one empty piece, null none.
        /// </summary>
        public static string[] StrSplit200(string text, int width)
        {
            var parts = new List<string>();
            for (int i = 0; text != null && (i == 0 || i < text.Length); i += width)
                parts.Add(text.Substring(i, Math.Min(width, text.Length - i)));
            return parts.ToArray();
        }

        /// <summary>
        /// Wraps the text at spaces into lines of at most width characters; a longer word is cut.
        /// Null or "" gives no lines.
        /// </summary>
        public static string[] StrSplitWords(string text, int width)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (string w in (text ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string word = w;
                if (line.Length > 0 && line.Length + 1 + word.Length > width)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                while (word.Length > width)
                {
                    lines.Add(word.Substring(0, width));
                    word = word.Substring(width);
                }
                if (line.Length > 0)
                    line.Append(' ');
                line.Append(word);
            }
            if (line.Length > 0)
                lines.Add(line.ToString());
            return lines.ToArray();
        }

        /// <summary>
        /// An XML date-time in the form mask gives; with useTransTime it is first turned into local
        /// time. Text that is no date-time is given back as it is.
        /// </summary>
        public static string StringToDateTime(string value, bool useTransTime, string mask)
        {
            DateTimeOffset dt;
            if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt))
                return value;
            return (useTransTime ? dt.ToLocalTime() : dt).ToString(mask, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An amount in kopecks as roubles with two decimals, the whole part in groups of groupSize
        /// digits: "123456789", 3 gives "1 234 567.89". Text that is no number is given back as it is.
        /// </summary>
        public static string strSumma(string amount, int groupSize)
        {
            long kop;
            if (!long.TryParse(amount, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out kop))
                return amount;
            var nfi = new NumberFormatInfo { NumberGroupSeparator = " ", NumberDecimalSeparator = ".", NumberGroupSizes = new[] { groupSize } };
            return (kop / 100m).ToString("N2", nfi);
        }
    }
}
