/*
 * Adds state updates by record id and a data file-name lookup.
 */
using cos.Ufebs;

namespace beltatra.Stg
{
    public interface IStorageAdapterForGates : IStorage
    {
        bool UpdateState(string recordId, DocState state);
        string GetDataFilename(string recordId);
    }
}
