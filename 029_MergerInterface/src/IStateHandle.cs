/*
 * Read-only view of a document's saved and modification state.
 */
namespace MergerInterface
{
    public interface IStateHandle
    {
        bool IsSaved { get; }
        bool IsModified { get; }
        bool HasBeenModified { get; }
    }
}
