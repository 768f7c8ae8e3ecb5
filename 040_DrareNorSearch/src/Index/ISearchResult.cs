using System.Collections.Generic;

namespace DrareNor.Search.Index
{
  /// <summary>
  /// One found item: its stored field values by name.
  /// </summary>
  public interface ISearchResult
  {
    string this[string name] { get; }
    IEnumerable<string> FieldsName { get; }
    int FieldCount { get; }
  }
}
