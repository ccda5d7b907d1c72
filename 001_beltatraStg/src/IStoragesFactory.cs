/*
 * Creates universal storages from a description, wraps one as shadowed, or adapts one for gates.
 */
namespace beltatra.Stg
{
    public interface IStoragesFactory
    {
        IUniversalStorage CreateStorage(StorageDescription sd);
        IUniversalStorage CreateShadowedStorage(IUniversalStorage storage);
        IStorageAdapterForGates CreateStorageForGates(IUniversalStorage storage);
    }
}
