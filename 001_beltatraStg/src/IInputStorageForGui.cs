/*
 * GUI storage that can also check existence by author, date and number.
 */
namespace beltatra.Stg
{
    public interface IInputStorageForGui : IStorageForGui
    {
        bool ExistsEdRefId(string edAuthor, string edDate, string edNo);
    }
}
