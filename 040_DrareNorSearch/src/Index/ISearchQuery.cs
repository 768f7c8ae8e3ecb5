using System;

namespace DrareNor.Search.Index
{
  /// <summary>
  /// Criteria of one query; Clause says how they are combined.
  /// </summary>
  public interface ISearchQuery
  {
    int CriteriaCount { get; }
    QueryClause Clause { get; set; }

    void AddCriteria(string name, DateTime limit, QueryComparaison comparaison);
    void AddCriteria(string name, string value, CriteriaType type);
    void AddCriteria(string name, DateTime begin, DateTime end, bool include);
    void AddCriteria(string name, int begin, int end, int pad, bool include);
  }
}
