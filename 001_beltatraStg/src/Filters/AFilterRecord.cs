namespace beltatra.Stg.Filters
{
    /// <summary>
    /// One condition of a filter on one attribute value. FilterAttributes checks the conditions
    /// with the lowest Weight first.
    /// </summary>
    internal abstract class AFilterRecord
    {
        protected readonly string MinValue;
        protected readonly string MaxValue;

        internal int Weight { get; set; }

        protected AFilterRecord(string minValue, string maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        internal abstract bool IsMatched(string value);
    }
}
