using System;
using System.Collections.Generic;

namespace DrareNor.Search.Index
{
  /// <summary>
  /// The results of a search, by index or by enumeration.
  /// </summary>
  public interface IResultReader : IEnumerable<ISearchResult>, IDisposable
  {
    int Count { get; }
    ISearchResult this[int index] { get; }
  }
}
