/*
 * Lets a search component be set up from an index directory path.
 */
namespace SEInterfaces.SearchEngine
{
    public interface ISearchInitializable
    {
        void Initialize(string indexDirectory);
    }
}
