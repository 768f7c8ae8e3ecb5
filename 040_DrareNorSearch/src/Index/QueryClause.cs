namespace DrareNor.Search.Index
{
  /// <summary>
  /// How criteria or queries are combined. Both spellings the callers use share one value.
  /// </summary>
  public enum QueryClause
  {
    AND = 0,
    OR = 1,
    NOT = 2,
    And = AND,
    Or = OR,
    Not = NOT
  }
}
