using System;
using System.Globalization;

namespace obveza.Tools
{
    public static class Input
    {
        private static readonly string[] DateFormats = { "dd.MM.yyyy", "yyyy-MM-dd" };

        /// <summary>
        /// Reads a date written as dd.MM.yyyy or as yyyy-MM-dd; any other text throws FormatException.
        /// </summary>
        public static DateTime StrToDate(string date)
        {
            return DateTime.ParseExact(date.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>
        /// Turns a transport (UTC) time such as 2024-03-01T09:15:00Z into local time in the same form.
        /// Text that is not a time is given back unchanged.
        /// </summary>
        public static string GetLocalTime(string time)
        {
            DateTime utc;
            if (!DateTime.TryParse(time, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utc))
                return time;
            return utc.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
