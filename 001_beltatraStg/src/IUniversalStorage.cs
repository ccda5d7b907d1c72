namespace beltatra.Stg
{
    /// <summary>
    /// A storage as the factory creates it: usable by the user interface and by gates.
    /// </summary>
    public interface IUniversalStorage : IStorageForGui, IStorageAdapterForGates
    {
        StorageDescription Description { get; }
        void ResetStorage();
    }
}
