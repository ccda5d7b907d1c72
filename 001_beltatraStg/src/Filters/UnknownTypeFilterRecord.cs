/*
 * A filter record with no bounds and weight 0 whose IsMatched rejects every value, including null
 * and empty.
 */
using beltatra.Stg.Properties;

namespace beltatra.Stg.Filters
{
    internal class UnknownTypeFilterRecord : AFilterRecord
    {
        internal const int UNKNOWNTYPE_FILTER_WEIGHT = 0;

        internal UnknownTypeFilterRecord()
            : base(null, null)
        {
            Weight = UNKNOWNTYPE_FILTER_WEIGHT;
        }

        internal override bool IsMatched(string value)
        {
            return false;
        }
    }
}
