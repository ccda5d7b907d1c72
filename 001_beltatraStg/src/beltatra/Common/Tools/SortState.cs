/*
 * Provides a comparison callback that orders StorageAttributes records by a chosen field. Date and
 * Time kinds compare EDDate and the time of day of TimeStamp directly. Other kinds look up the
 * property named by OrderBy through TypeDescriptor, take the string form of its value, and compare
 * those strings after parsing them according to FieldType. Empty values sort before non-empty
 * ones.
 */
using beltatra.Stg;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace beltatra.Common.Tools
{
    public class SortState
    {
        public SortOrder SortOrder { get; set; } = SortOrder.Ascending;
        public string OrderBy { get; set; } = String.Empty;
        public FieldType FieldType { get; set; } = FieldType.String;

        public SortState()
        {}

        /// <summary>
        /// A null source leaves the defaults: Ascending order, an empty OrderBy and String as the
        /// field type.
        /// </summary>
        public SortState(SortState sortState)
        {
            if (sortState == null)
            { return; }
            SortOrder = sortState.SortOrder;
            OrderBy = sortState.OrderBy;
            FieldType = sortState.FieldType;
        }

        public int SortDelegate(StorageAttributes x, StorageAttributes y)
        {
            // The Date and Time kinds bypass OrderBy entirely.
            if (FieldType == FieldType.Date
                || FieldType == FieldType.Time)
            {
                return ConvertToDateAndComapre(x, y, FieldType);
            }
            // The lookup ignores case, so OrderBy only needs to match the property name without
            // regard to case.
            PropertyDescriptor propDesc = TypeDescriptor.GetProperties(typeof(StorageAttributes)).Find(OrderBy, true);
            return ConvertByTypeAndCompare(FieldType, propDesc.GetValue(x)?.ToString(), propDesc.GetValue(y)?.ToString());
        }

        private int ConvertToDateAndComapre(StorageAttributes a, StorageAttributes b, FieldType fieldType)
        {
            // An EDDate that cannot be parsed leaves DateTime.MinValue, so such records sort
            // before every parseable date.
            DateTime.TryParse(a.EDDate, out DateTime dateA);
            DateTime.TryParse(b.EDDate, out DateTime dateB);
            int edDate = dateA.CompareTo(dateB);
            TimeSpan timeSpanA = a.TimeStamp.TimeOfDay;
            TimeSpan timeSpanB = b.TimeStamp.TimeOfDay;
            int timeSpan = timeSpanA.CompareTo(timeSpanB);
            switch (fieldType)
            {
                case FieldType.Date:
                    // When the dates are equal, the time of day breaks the tie; for example, 09:00
                    // against 14:30 on the same date gives a negative result.
                    if (edDate == 0)
                    {
                        return timeSpan;
                    }
                    return edDate;
                case FieldType.Time:
                    return timeSpan;
                default: return 0;
            }
        }
        private int ConvertByTypeAndCompare(FieldType fieldType, string a, string b)
        {
            // Null and empty values count as equal to each other and lower than any other value.
            if (String.IsNullOrEmpty(a) && String.IsNullOrEmpty(b))
            { return 0; }
            if (String.IsNullOrEmpty(a))
            { return -1; }
            if (String.IsNullOrEmpty(b))
            { return 1; }

            switch (fieldType)
            {
                case FieldType.String:
                case FieldType.State:
                case FieldType.Source:
                case FieldType.Control:
                case FieldType.User:
                    // These kinds use string.CompareTo, which compares by the current culture.
                    return a.CompareTo(b);
                case FieldType.Summa:
                    // A value that fails to parse counts as 0, so "abc" compares equal to "0".
                    long.TryParse(a, out long summ);
                    long.TryParse(b, out long anotherSumm);
                    return summ.CompareTo(anotherSumm);

                case FieldType.Int:
                    int.TryParse(a, out int intValue);
                    int.TryParse(b, out int anotherIntValue);
                    return intValue.CompareTo(anotherIntValue);
                case FieldType.ED:
                    // A name that fails to parse gives the enum's zero value, and the comparison
                    // then uses the underlying numeric values.
                    Enum.TryParse(a, out obveza.Ufebs.Enums.DocTypes edType);
                    Enum.TryParse(b, out obveza.Ufebs.Enums.DocTypes anotherEdType);
                    return edType.CompareTo(anotherEdType);
                default:
                    return 0;
            }
        }
    }
}
