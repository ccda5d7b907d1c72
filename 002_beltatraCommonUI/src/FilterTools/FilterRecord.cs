/*
 * Holds one filter condition (a field type, a field name and lower and upper bounds) and converts
 * it to and from a four-part text joined by semicolons, such as "T;Price;1;5".
 */
using System;
using System.Windows.Forms;

using obveza.Logs;
using obveza.Tools;

using beltatra.Stg;
using beltatra.Common.Tools;

namespace beltatra.Common.UI.FilterTools
{
	// Запись фильтрации
	internal sealed class FilterRecord
	{
		internal FilterRecord(FieldType type, string fieldName, object minValue , object maxValue)
		{
			Type = type;
			FieldName = fieldName;
			this.minValue = minValue;
			this.maxValue = maxValue;
		}

		internal FilterRecord(FilterRecord fr)
		{
			// Bound objects are shared with the source record, not cloned.
			Type = fr.Type;
			FieldName = fr.FieldName;
			minValue = fr.minValue;
			maxValue = fr.maxValue;
		}

		internal FilterRecord(string str)
		{
			// The text needs at least four parts, or indexing throws. Parts after the fourth are
			// ignored.
			string[] c = str.Split(new char[]{';'});
			Type = StorageAttributes.GetFieldType(c[0].ToString());
			FieldName = c[1].ToString();
			// Parsed bounds are always strings, whatever type they had before ToString.
			minValue = c[2].ToString();
			maxValue = c[3].ToString();
		}

		public override string ToString()
		{
			return string.Format("{0};{1};{2};{3}", Type.ToString(), FieldName, minValue.ToString(), maxValue.ToString());
		}

		internal void FromString(string str)
		{
			// Overwrites all four fields, parsed the same way as in the string constructor.
			string[] c = str.Split(new char[]{';'});
			Type=StorageAttributes.GetFieldType(c[0].ToString());
			FieldName = c[1].ToString();
			minValue = c[2].ToString();
			maxValue = c[3].ToString();
		}

		internal FieldType Type;
		internal string FieldName;
		internal object minValue;
		internal object maxValue;
	}
}
