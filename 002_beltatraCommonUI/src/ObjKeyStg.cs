/*
 * Read-only pair of a string key and a GUI storage, both fixed at construction.
 */
using System;
using beltatra.Stg;

namespace beltatra.Common.UI
{
    public class ObjKeyStg
    {
        public readonly String Key;
        public readonly IStorageForGui Stg;

        public ObjKeyStg(string key, IStorageForGui stg)
        {
            Key = key;
            Stg = stg;
        }
    }
}
