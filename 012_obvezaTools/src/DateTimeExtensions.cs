using System;
using System.Globalization;

namespace obveza.Tools.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date in the form the documents carry it: yyyy-MM-dd.
        /// </summary>
        public static string ToGostDateString(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
