using System.Collections;
using System.Collections.Generic;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using DrareNor.Search.Core;
using DrareNor.Search.Index;

namespace DrareNor.Search.Lucene.Index
{
	/// <summary>
	/// Reading end result of a search.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The object uses enumerator query facilities to work with
	/// end results returned by a search request. The result set is
	/// composed by Lucene's documents; in order to limit the impact
	/// of Lucene specific implementations the results are wrapped as
	/// <see cref="ISearchResult"/> objects trough enumeration.
	/// </para>
	/// </remarks>
	internal class LuceneResultReader : IResultReader
	{
		#region InternalEnumerator class

		/// <summary>
		/// Lazy enumerator over hits that reads each document on demand; the reader enumerates its
		/// copied list instead.
		/// </summary>
		private class InternalEnumerator : IEnumerator<ISearchResult>
		{
			private readonly IndexSearcher m_searcher;
			private readonly TopDocs m_hits;
			private int m_index;

			public InternalEnumerator(IndexSearcher searcher, TopDocs hits)
			{
				m_searcher = searcher;
				m_hits = hits;
				// Starts before the first hit, so the first MoveNext lands on index 0.
				m_index = -1;
			}

			#region IEnumerator<ISearchResult> Member

			ISearchResult IEnumerator<ISearchResult>.Current
			{
				get
				{
					Document doc = m_searcher.Doc(m_hits.ScoreDocs[m_index].Doc);
					return new LuceneSearchResult(doc);
				}
			}

			#endregion

			#region IDisposable Member
			/// <summary>
			/// Dispose object's resources
			/// </summary>
			/// <remarks>
			/// As there is no need of explicit disposition, the method does nothing
			/// </remarks>
			public void Dispose() { }
			#endregion

			#region IEnumerator Member

			/// <summary>
			/// Advances only while a next hit exists; once past the end it keeps returning false
			/// and the index stays on the last hit.
			/// </summary>
			public bool MoveNext()
			{
				if (m_index + 1 < m_hits.ScoreDocs.Length)
				{
					m_index++;
					return true;
				}
				//end reached
				return false;
			}

			public void Reset()
			{
				// Reset puts the index on 0 rather than -1, so the next MoveNext skips the first
				// hit.
				m_index = 0;
			}

			public object Current
			{
				get
				{
					return ((IEnumerator<ISearchResult>)this).Current;
				}
			}

			#endregion
		}
		#endregion

		#region Private data
		/// <summary>
		/// This searcher is never assigned; results do not depend on it staying open.
		/// </summary>
		private readonly IndexSearcher m_indexSearcher;
		private readonly IList<ISearchResult> m_docs;
		#endregion

		#region Constructor

		/// <summary>
		/// Every hit is copied into a list up front, so the reader stays usable after the searcher
		/// that produced the hits is closed; a null or empty hits gives Count 0.
		/// </summary>
		public LuceneResultReader(IndexSearcher searcher, TopDocs hits)
		{
			m_docs = new List<ISearchResult>();
			if (hits != null && hits.ScoreDocs.Length > 0)
			{
				for (int i = 0; i < hits.ScoreDocs.Length; i++)
				{
					m_docs.Add(new LuceneSearchResult(searcher.Doc(hits.ScoreDocs[i].Doc)));
				}
			}
		}
		#endregion

		#region IResultReader Members

		/// <summary>
		/// Gets the count of elements retrieved by query
		/// </summary>
		public int Count
		{
			get
			{
				return m_docs.Count;
			}
		}

		/// <summary>
		/// Gets element by index.
		/// </summary>
		/// <param name="index">zero-based index of the element</param>
		/// <returns>
		/// A reference to a found element
		/// </returns>
		public ISearchResult this[int index]
		{
			get
			{
				return m_docs[index];
			}
		}

		#endregion

		#region IEnumerable<ISearchResult> Members

		/// <summary>
		/// Enumerates end results.
		/// </summary>
		IEnumerator<ISearchResult> IEnumerable<ISearchResult>.GetEnumerator()
		{
			return m_docs.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return ((IEnumerable<ISearchResult>)this).GetEnumerator();
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose the object, finalizing and releasing object's resources.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
	}
}
