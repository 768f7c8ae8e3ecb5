namespace DrareNor.Search.Index
{
  /// <summary>
  /// How a text criteria matches: Default (Contains) goes through the analyzer, Keyword (Exact)
  /// matches the stored term as it is.
  /// </summary>
  public enum CriteriaType
  {
    Default = 0,
    Keyword = 1,
    WildCard = 2,
    SoundLike = 3,
    Contains = Default,
    Exact = Keyword
  }
}
