using System;
using System.Collections.Generic;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using DrareNor.Search.Index;

namespace DrareNor.Search.Lucene.Index
{
	/// <summary>
	/// A result with properties values indexed from a generic Lucene item (IIndexable)
	/// </summary>
	/// <remarks>
	/// The <see cref="LuceneResultReader"/> enumerator use this class in order
	/// to access document properties of the result in a strongly typed way
	/// </remarks>
	internal class LuceneSearchResult : ISearchResult
	{
		#region Private data
		private readonly Document m_document;
		/// <summary>
		/// -1 marks the count as not yet read; it is filled on first access and then cached.
		/// </summary>
		private int m_fieldCount = -1;
		#endregion

		#region Constructor
		public LuceneSearchResult(Document document)
		{
			m_document = document;
		}
		#endregion

		#region ISearchResult Members

		/// <summary>
		/// Gets the value of <paramref name="name"/> indexed property as string.
		/// </summary>
		/// <param name="name">The name of the indexed property.</param>
		/// <returns>The value of the requested property as string.</returns>
		/// <example>
		/// Assuming r an instance of ISearchResult, ask for property named "LocalId" 
		/// by:
		/// string id = r["LocalId"];
		/// <seealso cref="IIndexable"/>
		/// </example>
		public string this[string name]
		{
			get
			{
				// Returns null when the document has no field of that name.
				return m_document.Get(name);
			}
		}

		/// <summary>
		/// Gets an enumerable object used to iterate indexed fields name
		/// </summary>
		/// <value>Enumerate indexed fields name</value>
		/// <example>
		/// Assuming r an instance of ISearchResult, access
		/// the fields name by:
		/// foreach(string name in r.FieldsName)
		/// {
		///		Debug.WriteLine(r[name]);
		/// }
		/// </example>
		public IEnumerable<string> FieldsName
		{
			get
			{
				// Fields that are not Field instances still yield an entry, as null, so the number
				// of names matches FieldCount.
				foreach (object item in m_document.Fields)
				{
					string name = null;
					Field field = item as Field;
					if (field != null)
						name = field.Name;
					yield return name;
				}
			}
		}

		/// <summary>
		/// Gets the count of result's indexed properties
		/// </summary>
		/// <value>Number of fields discovered</value>
		public int FieldCount
		{
			get
			{
				if (m_fieldCount == -1)
					m_fieldCount = m_document.Fields.Count;
				return m_fieldCount;
			}
		}

		#endregion
	}
}
