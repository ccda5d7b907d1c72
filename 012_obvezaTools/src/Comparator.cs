using System;
using System.Linq;

namespace obveza.Tools
{
    public static class Comparator
    {
        /// <summary>
        /// True when at least one string of the first list is also in the second.
        /// </summary>
        public static bool FindAny(string[] first, string[] second)
        {
            if (first == null || second == null)
                return false;
            return first.Any(s => Array.IndexOf(second, s) >= 0);
        }

        public static bool CompareHash(byte[] first, byte[] second)
        {
            return first != null && second != null && first.SequenceEqual(second);
        }
    }
}
