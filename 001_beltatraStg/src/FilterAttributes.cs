using System.Collections.Generic;
using System.Linq;
using beltatra.Stg.Filters;

namespace beltatra.Stg
{
    /// <summary>
    /// Search criteria: a record matches when every added condition matches its attribute value.
    /// Without conditions every record matches.
    /// </summary>
    public class FilterAttributes
    {
        private readonly List<KeyValuePair<StorageAttribute, AFilterRecord>> _records = new List<KeyValuePair<StorageAttribute, AFilterRecord>>();

        public void Add(StorageAttribute attribute, AttributeType type, Filter filter)
        {
            AFilterRecord record;
            if (type == AttributeType.Time) record = new TimeFilterRecord(filter.MinValue, filter.MaxValue);
            else if (type == AttributeType.Unknown) record = new UnknownTypeFilterRecord();
            else record = new ValueFilterRecord(filter.MinValue, filter.MaxValue);
            _records.Add(new KeyValuePair<StorageAttribute, AFilterRecord>(attribute, record));
            // Cheaper conditions first, so that a record fails as early as possible.
            _records.Sort((a, b) => a.Value.Weight.CompareTo(b.Value.Weight));
        }

        public bool IsMatched(StorageAttributes attributes)
        {
            return _records.All(r => r.Value.IsMatched(attributes[r.Key]));
        }
    }
}
