using System;
using DrareNor.Search.Core;

namespace DrareNor.Search.Index
{
  /// <summary>
  /// Adds, finds and deletes indexable items in one index directory.
  /// </summary>
  public interface IIndexer : IDisposable
  {
    event EventHandler Deleted;
    event EventHandler<IndexedArgs> DataIndexed;

    string IndexDirectory { get; set; }
    bool IsLocked { get; }
    string LastIndexMessage { get; }
    int DocumentsCount { get; }

    void OptimizeIndex();
    void UnLock();
    IndexOperationResult Index(IIndexable indexable);
    /// <summary>
    /// Takes the same name and value pair that Delete takes.
    /// </summary>
    IndexOperationResult Index(string keyName, string keyValue, IIndexable indexable);
    IResultReader Find(ISearchQuery query, Language language);
    IResultReader Find(ISearchQuery[] queries, Language language, QueryClause clause, SortingField[] sortingFields);
    /// <summary>
    /// Returns an int, so callers can see how many items the call affected.
    /// </summary>
    int Delete(string name, string value);
  }
}
