using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;

namespace DrareNor.Search.Lucene.Analysis
{
	/// <summary>
	/// Provide analyzer for latin based languages
	/// </summary>
	internal class StandardLatinAnalyzer : StandardAnalyzer
	{

		/// <returns> A TokenStream build from a StandardTokenizer filtered with
		/// StandardFilter, ElisionFilter, ISOLatin1AccentFilter, LowerCaseFilter
		/// </returns>
		public override TokenStream TokenStream(System.String fieldName, System.IO.TextReader reader)
		{
			// The false flag is passed as the tokenizer's second argument; changing it changes the
			// tokens, so queries must use the same analyzer as indexing.
			TokenStream result = new StandardTokenizer(reader, false);
			result = new StandardFilter(result);
			result = new ElisionFilter(result);
			result = new ISOLatin1AccentFilter(result);
			// Lower-casing runs last, after accents are folded and elisions stripped, so the terms
			// differ only in case.
			result = new LowerCaseFilter(result);
			return result;
		}
	}
}
