/*
 * Immutable description of one sort key: the field name to sort on and whether its order is
 * reversed.
 */
using System;

namespace DrareNor.Search.Index
{
  public class SortingField
  {
    private readonly string fieldName;
    private readonly bool reverse;

    public SortingField(string fieldName, bool reverse)
    {
      this.fieldName = fieldName;
      this.reverse = reverse;
    }

    public string FieldName
    {
      get { return fieldName; }
    }

    public bool Reverse
    {
      get { return reverse; }
    }
  }
}
