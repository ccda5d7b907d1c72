/*
 * Gate-side storage for received records: update with file name and attributes, plus received and
 * decoded lookups.
 */
namespace beltatra.Stg
{
    public interface IReceivedStorageAdapterForGates : IStorageAdapterForGates
    {
        void Update(string recordId, string filename, StorageAttributes attributes);
        string[] FindReceived();
        string[] FindDecoded();
    }
}
