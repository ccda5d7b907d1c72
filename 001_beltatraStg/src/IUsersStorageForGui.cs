/*
 * GUI storage that can also replace a record's data by id.
 */
namespace beltatra.Stg
{
    public interface IUsersStorageForGui : IStorageForGui
    {
        void UpdateData(string recordId, byte[] data);
    }
}
