namespace DrareNor.Search.Core
{
  /// <summary>
  /// Language of indexed text. Neutral and UniversalLatin use the standard Latin analyzer; any
  /// other name is taken as a Snowball stemmer name.
  /// </summary>
  public enum Language
  {
    Neutral = 0,
    UniversalLatin = Neutral
  }
}
