namespace beltatra.Common.Tools
{
    using System.Collections.Generic;

    /// <summary>
    /// Participants keyed by SWIFT BIC: an item with several comma-separated BICs is found under
    /// each of them; an item without a BIC is not listed.
    /// </summary>
    public class ItemList574BySwift : Dictionary<string, ItemInfo574>
    {
        public void add(ItemInfo574 pItemInfo)
        {
            if (string.IsNullOrEmpty(pItemInfo.SWIFTBIC))
            {
                return;
            }

            foreach (var bic in pItemInfo.SWIFTBIC.Split(','))
            {
                this[bic] = pItemInfo;
            }
        }
    }
}
