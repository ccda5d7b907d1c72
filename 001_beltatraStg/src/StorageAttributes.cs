using System;
using System.Collections.Generic;
using System.Globalization;
using cos.Ufebs;
using obveza.Tools;
using obveza.Ufebs.Enums;
using beltatra.Stg.Properties;

namespace beltatra.Stg
{
    /// <summary>
    /// The attributes of a record. Only the fields that were set are present (Contains), so an
    /// update carries just the fields it changes. Every value is kept as text.
    /// </summary>
    public class StorageAttributes
    {
        private const string TIME_STAMP_FORMAT = "yyyyMMdd:HHmmss";
        private readonly Dictionary<StorageAttribute, string> _values = new Dictionary<StorageAttribute, string>();

        public StorageAttributes()
        {
        }

        /// <summary>
        /// The empty attributes of a new record of the described storage.
        /// </summary>
        public StorageAttributes(StorageDescription storageDescription)
            : this()
        {
        }

        public StorageAttributes(StorageAttributes source)
        {
            foreach (var pair in source._values) _values[pair.Key] = pair.Value;
        }

        /// <summary>
        /// A field that is not set reads as an empty string.
        /// </summary>
        public string this[StorageAttribute attribute]
        {
            get { return _values.TryGetValue(attribute, out string value) ? value : string.Empty; }
            set { _values[attribute] = value ?? string.Empty; }
        }

        public IEnumerable<StorageAttribute> Fields => _values.Keys;

        public bool Contains(StorageAttribute attribute)
        {
            return _values.ContainsKey(attribute);
        }

        public string RecId { get { return this[StorageAttribute.RecId]; } set { this[StorageAttribute.RecId] = value; } }
        public string EDNo { get { return this[StorageAttribute.EDNo]; } set { this[StorageAttribute.EDNo] = value; } }
        public string EDDate { get { return this[StorageAttribute.EDDate]; } set { this[StorageAttribute.EDDate] = value; } }
        public string EDAuthor { get { return this[StorageAttribute.EDAuthor]; } set { this[StorageAttribute.EDAuthor] = value; } }
        public string MessageId { get { return this[StorageAttribute.MessageId]; } set { this[StorageAttribute.MessageId] = value; } }
        public string AppMessageId { get { return this[StorageAttribute.AppMessageId]; } set { this[StorageAttribute.AppMessageId] = value; } }
        public string FileName { get { return this[StorageAttribute.FileName]; } set { this[StorageAttribute.FileName] = value; } }
        public string UserName { get { return this[StorageAttribute.UserName]; } set { this[StorageAttribute.UserName] = value; } }
        public string WorkplaceNumber { get { return this[StorageAttribute.WorkplaceNumber]; } set { this[StorageAttribute.WorkplaceNumber] = value; } }

        public DocState State
        {
            get { return ParseEnum<DocState>(StorageAttribute.State); }
            set { this[StorageAttribute.State] = value.ToString(); }
        }

        public DocTypes DocType
        {
            get { return ParseEnum<DocTypes>(StorageAttribute.EDType); }
            set { this[StorageAttribute.EDType] = value.ToString(); }
        }

        public DocSource Source
        {
            get { return ParseEnum<DocSource>(StorageAttribute.Source); }
            set { this[StorageAttribute.Source] = value.ToString(); }
        }

        public bool Control
        {
            get { return this[StorageAttribute.Control] == "1"; }
            set { this[StorageAttribute.Control] = value ? "1" : "0"; }
        }

        /// <summary>
        /// Kept as "yyyyMMdd:HHmmss"; a missing or unreadable stamp reads as DateTime.MinValue.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                DateTime.TryParseExact(this[StorageAttribute.Timestamp], TIME_STAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime stamp);
                return stamp;
            }
            set { this[StorageAttribute.Timestamp] = value.ToString(TIME_STAMP_FORMAT, CultureInfo.InvariantCulture); }
        }

        private T ParseEnum<T>(StorageAttribute attribute) where T : struct
        {
            Enum.TryParse(this[attribute], out T value);
            return value;
        }

        /// <summary>
        /// Parses a FieldType name as FilterRecord writes it; an unknown name gives Unknown.
        /// </summary>
        public static FieldType GetFieldType(string name)
        {
            return Enum.TryParse(name, true, out FieldType type) ? type : FieldType.Unknown;
        }

        /// <summary>
        /// The attribute with this field name, in any letter case.
        /// </summary>
        public static StorageAttribute GetAttribute(string fieldName)
        {
            if (Enum.TryParse(fieldName, true, out StorageAttribute attribute) && Enum.IsDefined(typeof(StorageAttribute), attribute))
                return attribute;
            throw new ObvezaApplicationException(string.Format(Resources.StorageAttributesUnknownField, fieldName));
        }
    }
}
