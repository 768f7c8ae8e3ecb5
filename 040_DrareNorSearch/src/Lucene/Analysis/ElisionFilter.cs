/*
 * Lucene token filter that strips a leading French elided article or pronoun, such as the l in
 * l'avion, from each token. It finds the earliest straight or curly apostrophe. When the text
 * before it, lower-cased, is one of the listed short words, the term is replaced by the text after
 * the apostrophe; all other tokens pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Index;

namespace DrareNor.Search.Lucene.Analysis
{
  sealed class ElisionFilter : TokenFilter
  {
    private readonly List<string > articles = null;
    private static readonly string apostrophes = "'’";
    private readonly ICharTermAttribute termAtt;

    public ElisionFilter(TokenStream input) : base(input)
    {
      articles = new List<string>();
      articles.AddRange(new string[] { "l", "m", "t", "qu", "n", "s", "j", "c", "d", "ç" });
      termAtt = AddAttribute<ICharTermAttribute>();
    }

    public override bool IncrementToken()
    {
      if (!m_input.IncrementToken()) return false;

      string tokenText = termAtt.ToString();
      int apostrophesIndex = -1;      
      
      for (int i = 0; i < apostrophes.Length; i++)
      {
        // This keeps the smallest position over both apostrophe kinds, so in "qu'aujourd'hui" only
        // "qu" is tested, and the term becomes "aujourd'hui".
        int index = tokenText.IndexOf(apostrophes[i]);
        if (index != -1)
          apostrophesIndex = apostrophesIndex == -1 ? index : Math.Min(index, apostrophesIndex);
      }     

      if (apostrophesIndex != -1 && articles.Contains(tokenText.Substring(0, apostrophesIndex).ToLower()))
      {
        termAtt.SetEmpty().Append(tokenText.Substring(apostrophesIndex + 1));
      }     

      return true;
    }
  }
}
