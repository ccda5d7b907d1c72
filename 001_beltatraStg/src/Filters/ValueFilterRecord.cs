using System.Globalization;

namespace beltatra.Stg.Filters
{
    /// <summary>
    /// Matches the min value exactly, or with a max value the inclusive range. Two numbers compare
    /// as numbers, anything else as ordinal text (so yyyyMMdd dates compare by date).
    /// </summary>
    internal class ValueFilterRecord : AFilterRecord
    {
        internal const int VALUE_FILTER_WEIGHT = 1;

        internal ValueFilterRecord(string minValue, string maxValue)
            : base(minValue ?? string.Empty, maxValue)
        {
            Weight = VALUE_FILTER_WEIGHT;
        }

        internal override bool IsMatched(string value)
        {
            if (string.IsNullOrEmpty(MaxValue)) return Compare(value, MinValue) == 0;
            return Compare(value, MinValue) >= 0 && Compare(value, MaxValue) <= 0;
        }

        private static int Compare(string a, string b)
        {
            if (decimal.TryParse(a, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal x)
                && decimal.TryParse(b, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal y))
                return x.CompareTo(y);
            return string.CompareOrdinal(a, b);
        }
    }
}
