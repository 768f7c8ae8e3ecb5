namespace DrareNor.Search.Core
{
  public enum IndexableType
  {
    /// <summary>
    /// The only value, and also the default, so an unset IndexableType means File.
    /// </summary>
    File = 0
  }
}
