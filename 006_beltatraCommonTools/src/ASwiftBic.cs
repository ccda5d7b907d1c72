namespace beltatra.Common.Tools
{
    using cos.Ufebs;

    /// <summary>
    /// Base of the SWIFT BIC directories: participants indexed by UIS (Items) and by each BIC
    /// (SwiftBicIndex). Lookups first let the directory reload if its data changed.
    /// </summary>
    public abstract class ASwiftBic
    {
        protected readonly object SwiftBicLock = new object();
        protected readonly ItemList574ByUis Items = new ItemList574ByUis();
        protected readonly ItemList574BySwift SwiftBicIndex = new ItemList574BySwift();

        public int itemCountSWIFT
        {
            get { return SwiftBicIndex.Count; }
        }

        public int itemCountUIS
        {
            get { return Items.Count; }
        }

        public abstract Header574 headerInfo { get; }

        protected abstract bool load();

        public abstract bool checkActual();

        public abstract int processED574(ED574 ed574);

        public virtual bool Init()
        {
            return load();
        }

        /// <summary>
        /// Null for an unknown BIC.
        /// </summary>
        public ItemInfo574 find(string pSWIFTBIC)
        {
            checkActual();
            ItemInfo574 item;
            return SwiftBicIndex.TryGetValue(pSWIFTBIC, out item) ? item : null;
        }

        /// <summary>
        /// Null for an unknown UIS.
        /// </summary>
        public ItemInfo574 findUIS(string pUIS)
        {
            checkActual();
            ItemInfo574 item;
            return Items.TryGetValue(pUIS, out item) ? item : null;
        }
    }
}
