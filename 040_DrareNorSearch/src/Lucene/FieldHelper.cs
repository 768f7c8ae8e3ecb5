/*
 * Builds Lucene document fields and returns null instead of a field when the name is missing, or,
 * for some overloads, when the value or reader is missing. Text fields are analyzed; keyword
 * fields are stored unanalyzed, with strings lower-cased and dates written as yyyyMMdd.
 */
using System;
using Lucene.Net.Documents;
using System.IO;

namespace DrareNor.Search.Lucene
{
  static class FieldHelper
  {
    public static Field Text(string name, string value, bool storeValue)
    {
      if (string.IsNullOrEmpty(name))
        return null;
      
      return new Field(name, value, storeValue ? Field.Store.YES : Field.Store.NO , Field.Index.ANALYZED );
    }

    public static Field Text(string name, TextReader reader)
    {
      if (string.IsNullOrEmpty(name) || reader == null)
        return null;

      // A field built from a reader is analyzed and not stored.
      return new Field(name, reader);
    }

    public static Field Keyword(string name, string value)
    {
      if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
        return null;
      
      return new Field(name, value.ToLower() , Field.Store.YES, Field.Index.NOT_ANALYZED);
    }

    public static Field Keyword(string name, DateTime date)
    {
      if (string.IsNullOrEmpty(name))
        return null;

      // A day-precision yyyyMMdd string sorts in date order as text and matches the yyyyMMdd range
      // bounds that LuceneSearchQuery builds.
      return new Field(name, string.Format("{0:yyyyMMdd}" ,date), Field.Store.YES, Field.Index.NOT_ANALYZED);
    }

  }
}
