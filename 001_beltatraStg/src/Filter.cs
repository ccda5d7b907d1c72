/*
 * Holds a string minimum and an optional string maximum; the one-argument constructor leaves the
 * maximum as an empty string.
 */
namespace beltatra.Stg
{
    public class Filter
    {
        public string MinValue { get; set; }
        public string MaxValue { get; set; } = string.Empty;

        public Filter(string minValue)
        {
            MinValue = minValue;
        }

        public Filter(string minValue, string maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }
}
