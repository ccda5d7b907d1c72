/*
 * Dictionary of reference entries keyed by UIS, where add merges a repeated key into the stored
 * entry instead of throwing on it. The incoming entry's SWIFTBIC joins a comma-separated list, and
 * its 501/503 flags are OR-ed in.
 */
namespace beltatra.Common.Tools
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [System.Serializable]
    public class ItemList574ByUis : Dictionary<string, ItemInfo574>
    {
        public ItemList574ByUis()
        {
        }

        /// <summary>
        /// Serialization constructor, which the dictionary's ISerializable support needs to rebuild
        /// the derived type.
        /// </summary>
        protected ItemList574ByUis(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public int add(ItemInfo574 pItemInfo)
        {
            if (ContainsKey(pItemInfo.UIS))
            {
                var fnd = this[pItemInfo.UIS];
                if (pItemInfo.SWIFTBIC != null)
                {
                    if (fnd.SWIFTBIC == null)
                    {
                        fnd.SWIFTBIC = pItemInfo.SWIFTBIC;
                    }
                    else if (System.Array.IndexOf(fnd.SWIFTBIC.Split(','), pItemInfo.SWIFTBIC) < 0)
                    {
                        fnd.SWIFTBIC += "," + pItemInfo.SWIFTBIC;
                    }
                }
                fnd.Enabled501 = fnd.Enabled501 || pItemInfo.Enabled501;
                fnd.Enabled503 = fnd.Enabled503 || pItemInfo.Enabled503;
            }
            else
            {
                Add(pItemInfo.UIS, pItemInfo);
            }

            // Always 1, so callers can sum calls as a record count even when entries merge.
            return 1;
        }
    }
}
