namespace DrareNor.Search.Index
{
  /// <summary>
  /// One named field of an indexable; RawField is the engine's own field object.
  /// </summary>
  public interface IField
  {
    string Name { get; }
    string StringValue { get; }
    object RawField { get; }
  }
}
