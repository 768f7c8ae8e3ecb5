/*
 * Collects criteria for a Lucene search in two lists. One holds ready-built TermQuery and
 * WildcardQuery objects for keyword and wildcard criteria. The other holds name/value items for
 * default, sound-like and range criteria, whose values are written in query-parser syntax: escaped
 * terms, a trailing ~ for fuzzy matching, and [a TO b] or {a TO b} ranges. Date and integer bounds
 * become fixed-width strings, so text order matches their order. The lists are exposed internally
 * through TermQueries and ContentQueryTerms, together with the Clause setting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DrareNor.Search.Index;
using Lucene.Net.Search;
using Lucene.Net.Index;
using DrareNor.Search.Utils;

namespace DrareNor.Search.Lucene.Index
{
  /// <summary>
  /// Deriving from MarshalByRefObject lets an instance be used by reference across application
  /// domain boundaries.
  /// </summary>
  class LuceneSearchQuery : MarshalByRefObject, ISearchQuery
  {
    #region Internal classes
    /// <summary>
    /// Pairs a field name with a value that is already in query-parser syntax.
    /// </summary>
    public class Item
    {
      private readonly string name;
      private readonly string value;

      public string Name
      {
        get { return name; }
      }

      public string Value
      {
        get { return value; }
      }

      public Item(string name, string value)
      {
        this.name = name;
        this.value = value;
      }
    }
    #endregion

    /// <summary>
    /// Criteria are combined with AND unless Clause is changed.
    /// </summary>
    QueryClause m_queryClause = QueryClause.AND;
    private readonly List<Query> m_termQueries = new List<Query>(10);
    private readonly List<Item> m_defaultQuertyTerms = new List<Item>(10);
    private static readonly string DATE_FORMAT = "yyyyMMdd";

    #region Internal properties
    internal List<Query> TermQueries
    {
      get { return m_termQueries; }
    }

    internal List<Item> ContentQueryTerms
    {
      get { return m_defaultQuertyTerms; }
    }
    #endregion

    #region ISearchQuery Members

    public int CriteriaCount
    {
      // Counts entries in both lists, so a SoundLike value of three words adds three.
      get { return m_termQueries.Count + m_defaultQuertyTerms.Count ; }
    }

    public QueryClause Clause
    {
      get { return m_queryClause; }
      set { m_queryClause = value; }
    }

    public void AddCriteria(string name, DateTime limit, QueryComparaison comparaison)
    {
      // Equal becomes a Default criterion on the yyyyMMdd string. GreaterThan and LessThan become
      // inclusive ranges that are open-ended at DateTime.MaxValue or DateTime.MinValue, so the
      // limit itself also matches; GreaterThan on d gives [d TO 99991231].
      if (comparaison == QueryComparaison.Equal)
        AddCriteria(name, limit.ToString(DATE_FORMAT), CriteriaType.Default);
      else if (comparaison == QueryComparaison.GreaterThan)
        AddCriteria(name, limit, DateTime.MaxValue, true);
      else if (comparaison == QueryComparaison.LessThan )
        AddCriteria(name, DateTime.MinValue , limit, true);
      else
        throw new ArgumentOutOfRangeException("comparaison", comparaison, "Invalid comparaison value");
    }

    /// <summary>
    /// Types other than these four are ignored. SoundLike splits the value on spaces and adds one
    /// fuzzy term per non-empty word, so "red  car" gives "red~" and "car~".
    /// </summary>
    public void AddCriteria(string name, string value, CriteriaType type)
    {
      if (type == CriteriaType.Keyword ||
        type == CriteriaType.WildCard
        || type == CriteriaType.Default
        )
      {
        InternalAddCriteria(name, value, type);
      }
      else if (type == CriteriaType.SoundLike)
      {
        string[] items = value.Split(' ');
        for (int i = 0; i < items.Length; i++)
        {
          items[i] = items[i].Trim();

          if (string.IsNullOrEmpty(items[i]))
            continue;

          InternalAddCriteria(name, items[i], type);
        }
      }
    }

    private void InternalAddCriteria(string name, string value, CriteriaType type)
    {
      string valueToWorkWith = value;
      switch (type)
      {
        case CriteriaType.Keyword:
          // Keyword values are lower-cased, as FieldHelper.Keyword stores them, because a
          // TermQuery bypasses analysis.
          m_termQueries.Add(new TermQuery(new Term(name, valueToWorkWith.ToLower())));
          break;
        case CriteriaType.Default:
        case CriteriaType.SoundLike:
          // Throws on a blank value; otherwise escapes the value so the parser reads it literally.
          valueToWorkWith = EscapeSpecialChar(valueToWorkWith);
          if (type == CriteriaType.SoundLike)
            valueToWorkWith += "~";
          
          m_defaultQuertyTerms.Add(new Item(name, valueToWorkWith));
          break;
        case CriteriaType.WildCard:
          // Tildes become spaces, and a * is appended when none is present, so "doc" searches as
          // the prefix "doc*". The value is lower-cased because WildcardQuery terms are not
          // analyzed.
          valueToWorkWith = RemoveInvalidChar(value, '~');
          if (valueToWorkWith.IndexOf("*") == -1)
            valueToWorkWith += "*";

          WildcardQuery q = new WildcardQuery(new Term(name, valueToWorkWith.ToLower()));
          m_termQueries.Add(q);
          break;
      }
    }

    /// <summary>
    /// Each of these is prefixed with a backslash before the text reaches the query parser
    /// ('/' opens a regular expression since Lucene 4).
    /// </summary>
    private const string SpecialCharacters = "\\+-!():^]{}~*?/";

    /// <summary>
    /// Both dates are written as yyyyMMdd, so text ranges follow date order.
    /// </summary>
    public void AddCriteria(string name, DateTime begin, DateTime end, bool include)
    {
      AddCriteria(name, begin.ToString(DATE_FORMAT), end.ToString(DATE_FORMAT), include);
    }

    public void AddCriteria(string name, int begin, int end , int pad, bool include)
    {
      // Zero-padding keeps text order equal to numeric order, e.g. 42 with pad 5 gives "00042";
      // the bounds are written as the index stores a number (Indexable.PadNumber).
      string s_begin = Indexable.PadNumber(begin, pad);
      string s_end = Indexable.PadNumber(end, pad);

      AddCriteria(name, s_begin, s_end, include);
    }
    #endregion

    /// <summary>
    /// Replaces each given character with a space and trims the result; throws when nothing is
    /// left, as with "~" alone.
    /// </summary>
    private static string RemoveInvalidChar(string inputString, params char [] charsToRemove)
    {
      StringBuilder outputString = new StringBuilder(inputString);
      foreach(char charToRemove in charsToRemove)
      {
        outputString.Replace(charToRemove , ' ');
      }

      string outp = outputString.ToString().Trim();
      if (string.IsNullOrEmpty(outp))
        throw new Exception("Search.InvalidQuery");

      return outp;
    }

    private static string EscapeSpecialChar(string inputString)
    {
      // Trims the input, rejects blank input, then puts a backslash before each special character.
      // Backslash comes first in SpecialCharacters, so existing backslashes are doubled before the
      // later escapes add new ones, which would otherwise be doubled again.
      string outputString = inputString.Trim ();
      if (string.IsNullOrEmpty(outputString))
        throw new Exception("Search.InvalidQuery");

      //eschape special characters
      foreach (char chr in SpecialCharacters)
      {
        if (inputString.IndexOf(chr) > -1)
          outputString = outputString.Replace(chr.ToString(), @"\" + chr);
      }

      return outputString;
    }

    /// <summary>
    /// Inclusive ranges use [begin TO end] and exclusive ones {begin TO end}; the tripled braces in
    /// the second format emit literal braces. For example, 1 to 20 with pad 3, exclusive, gives
    /// "{001 TO 020}".
    /// </summary>
    private void AddCriteria(string name, string begin, string end, bool include)
    {
      if (include)
        m_defaultQuertyTerms.Add(new Item(name, string.Format ("[{0} TO {1}]",begin , end)));
      else
        m_defaultQuertyTerms.Add(new Item(name, string.Format ("{{{0} TO {1}}}",begin , end))); 
    }
  }
}
