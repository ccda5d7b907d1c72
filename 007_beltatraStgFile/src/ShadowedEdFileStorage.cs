/*
 * Extends the shadowed storage with ED reference lookups: the wrapper keeps the wrapped storage as
 * an ED interface, and its gate adapter forwards SelectByEDRefId to that file storage rather than
 * to the shadow copy.
 */
using cos.Ufebs;
using System.Collections.Generic;

namespace beltatra.Stg.File
{
    public class ShadowedEdStorage : ShadowedFileStorage
    {
        internal IEdStorageAdapterForGates EdStorage { get; }

        internal ShadowedEdStorage(EdStorageFile storage) : base(storage)
        {
            EdStorage = (IEdStorageAdapterForGates)storage;
        }

        /// <summary>
        /// Overrides the base factory so gates get the ED-aware adapter.
        /// </summary>
        internal override IStorageAdapterForGates CreateStorageForGates()
        {
            return new EdStorageAdapterForGates(this);
        }
    }

    public class EdStorageAdapterForGates : FileStorageAdapterForGates,
        IEdStorageAdapterForGates
    {
        private readonly ShadowedEdStorage _shadowedEdStorage;

        public EdStorageAdapterForGates(ShadowedEdStorage shadowedStorage) : base(shadowedStorage)
        {
            _shadowedEdStorage = shadowedStorage;
        }

        public List<StorageAttributes> SelectByEDRefId(string EDAuthor, string EDDate, string EDNo)
        {
            return _shadowedEdStorage.EdStorage.SelectByEDRefId(EDAuthor, EDDate, EDNo);
        }
    }
}
