namespace DrareNor.Search.Index
{
  /// <summary>
  /// Direction of a date criteria; Before, Equals and After are the same values as LessThan,
  /// Equal and GreaterThan.
  /// </summary>
  public enum QueryComparaison
  {
    Equal = 0,
    GreaterThan = 1,
    LessThan = 2,
    Equals = Equal,
    After = GreaterThan,
    Before = LessThan
  }
}
