/*
 * Matches the time part of a compact timestamp against a time given on construction, or against a
 * range when a maximum is also given. Bounds are parsed once in the constructor and bad or missing
 * input throws there; IsMatched only returns false on malformed values.
 */
using System;
using System.Globalization;
using obveza.Tools;
using beltatra.Stg.Properties;

namespace beltatra.Stg.Filters
{
    internal class TimeFilterRecord : AFilterRecord
    {
        internal const int TIME_FILTER_WEIGHT = 3;
        private const string TIME_FORMAT = "hhmmss";
        private const string TIMESTAMP_FORMAT = "yyyyMMdd:hhmmss";
        private static readonly int _timeLength = TIME_FORMAT.Length;
        /// <summary>
        /// Offset of the time part: 15 - 6 = 9, the length of the date and colon before it.
        /// </summary>
        private static readonly int _timePrefixLength = TIMESTAMP_FORMAT.Length - _timeLength;
        private readonly TimeSpan _minValue;
        private readonly TimeSpan? _maxValue;

        internal TimeFilterRecord(string minValue, string maxValue = null)
            : base(minValue, maxValue)
        {
            // A missing minimum throws even when a maximum is given, with a distinct message when
            // both are missing.
            if (string.IsNullOrEmpty(minValue))
            {
                if (string.IsNullOrEmpty(maxValue)) throw new ObvezaApplicationException(Resources.MissingFilterValue);
                throw new ObvezaApplicationException(Resources.MissingFilterMinValue);
            }
            TimeSpan minTime;
            // Bounds use general TimeSpan parsing, such as "10:22:00", not the compact form the
            // matched values use.
            if (!TimeSpan.TryParse(minValue, out minTime)) throw new ObvezaApplicationException(string.Format(Resources.WrongTimeValue, minValue));
            _minValue = minTime;
            if (!string.IsNullOrEmpty(maxValue))
            {
                TimeSpan maxTime;
                if (!TimeSpan.TryParse(maxValue, out maxTime)) throw new ObvezaApplicationException(string.Format(Resources.WrongTimeValue, maxValue));
                _maxValue = maxTime;
            }
            Weight = TIME_FILTER_WEIGHT;
        }

        internal override bool IsMatched(string value)
        {
            // Values shorter than 15 characters cannot hold the time part and never match.
            if (string.IsNullOrEmpty(value) || value.Length < _timePrefixLength + _timeLength) return false;
            TimeSpan time;
            // For "20140302:102200" the slice is "102200", parsed as 10:22:00; characters after
            // the time are ignored.
            if (!TimeSpan.TryParseExact(value.Substring(_timePrefixLength, _timeLength), TIME_FORMAT, null, TimeSpanStyles.None, out time)) return false;
            // With a maximum the range is inclusive at both ends; without one only an exact time
            // matches.
            if (_maxValue.HasValue) return _minValue <= time && time <= _maxValue.Value;
            return TimeSpan.Compare(time, _minValue) == 0;
        }
    }
}
