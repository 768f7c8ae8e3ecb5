namespace DrareNor.Search.Index
{
  public enum IndexOperationResult
  {
    Succeed = 0,
    Failed = 1,
    /// <summary>
    /// An alias with the same value as Succeed: the two compare equal, and one switch cannot have a
    /// case for both.
    /// </summary>
    Successful = Succeed
  }
}
