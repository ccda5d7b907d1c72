/*
 * Groups DocElement nodes by element name, keeping every element that shares a name in one list in
 * insertion order. Add and Create append rather than replace, and the indexer never throws on a
 * missing name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace beltatra.Stg.Config
{
    [Serializable]
    public class DocElementDictionary : Dictionary<string, List<DocElement>>
    {
        public DocElementDictionary()
        {
        }

        protected DocElementDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public DocElement GetFirstOrCreate(string parKey)
        {
            // Returns the earliest element stored under the name, or creates and stores a new one.
            if (ContainsKey(parKey)) return this[parKey].First();
            var docElement = new DocElement(parKey);
            Add(parKey, docElement);
            return docElement;
        }

        public DocElement Create(string parKey)
        {
            var docElement = new DocElement(parKey);
            Add(parKey, docElement);
            return docElement;
        }

        /// <summary>
        /// An overload beside the base Add that takes a list: a second element with the same name
        /// joins the existing list instead of failing.
        /// </summary>
        public void Add(string parKey, DocElement parValue)
        {
            if (ContainsKey(parKey))
                this[parKey].Add(parValue);
            else
            {
                this[parKey] = new List<DocElement>();
                this[parKey].Add(parValue);
            }
        }

        public new List<DocElement> this[string key]
        {
            // A missing key returns a new empty list that is not stored, so adding to it leaves
            // the dictionary unchanged.
            get { return ContainsKey(key) ? base[key] : new List<DocElement>(); }
            set { base[key] = value; }
        }
    }
}
