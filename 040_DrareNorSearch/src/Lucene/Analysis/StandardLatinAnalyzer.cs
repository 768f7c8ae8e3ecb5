using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;

namespace DrareNor.Search.Lucene.Analysis
{
	/// <summary>
	/// Provide analyzer for latin based languages
	/// </summary>
	internal class StandardLatinAnalyzer : Analyzer
	{

		/// <returns> A TokenStream build from a StandardTokenizer filtered with
		/// StandardFilter, ElisionFilter, ISOLatin1AccentFilter (now ASCIIFoldingFilter), LowerCaseFilter
		/// </returns>
		protected override TokenStreamComponents CreateComponents(System.String fieldName, System.IO.TextReader reader)
		{
			// The Classic tokenizer and filter are the old Standard ones (possessive 's and acronym dots
			// removed). Queries must use the same analyzer as indexing, or the tokens differ.
			Tokenizer source = new ClassicTokenizer(LuceneVersion.LUCENE_48, reader);
			TokenStream result = new ClassicFilter(source);
			result = new ElisionFilter(result);
			result = new ASCIIFoldingFilter(result);
			// Lower-casing runs last, after accents are folded and elisions stripped, so the terms
			// differ only in case.
			result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result);
			return new TokenStreamComponents(source, result);
		}
	}
}
