/*
 * Read-only pair of storage attributes and a GUI storage, both fixed at construction.
 */
using beltatra.Stg;

namespace beltatra.Common.UI
{
    public class ObjAttrsStg
    {
        public readonly StorageAttributes Attrs;
        public readonly IStorageForGui Stg;

        public ObjAttrsStg(StorageAttributes attrs, IStorageForGui stg)
        {
            Attrs = attrs;
            Stg = stg;
        }
    }
}
