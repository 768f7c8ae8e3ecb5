using System;
using DrareNor.Search.Core;
using DrareNor.Search.Index;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;

namespace DrareNor.Search.Lucene.Index
{
	/// <summary>
	/// Concrete implementation of IField interface that provides the
	/// field's item as specialized Lucene's <see cref="Field"/> object
	/// </summary>
	[Serializable]
	internal class LuceneField : IField
	{
		#region Private data
		private readonly Field m_field;
		#endregion

		#region Constructor
		public LuceneField(Field field)
		{
			// A null field is refused here, so Name, StringValue and RawField never hit a null.
			if (field == null)
				throw new ArgumentNullException("field", "Field cannot be null");

			m_field = field;
		}
		#endregion

		#region IField Members

		/// <summary>
		/// Gets name of the field
		/// </summary>
		public string Name
		{
			get
			{
				return m_field.Name;
			}
		}

		/// <summary>
		/// Gets the value of the field.
		/// </summary>
		public string StringValue
		{
			get
			{
				return m_field.GetStringValue();
			}
		}

		/// <summary>
		/// Gets the item that implements
		/// this interface. 
		/// </summary>
		/// <remarks>
		/// <para>
		/// The raw field value is used by specialized classes to extract
		/// the specific object implements this interface.
		/// </para>
		/// <para>
		/// Currently the user of this interface should check the
		/// type of the returned object in order to proceed to further
		/// operations.
		/// </para>
		/// </remarks>
		public object RawField
		{
			// Returns the wrapped Lucene Field itself, so changes made through it show up in this
			// wrapper and in any document it is added to.
			get { return m_field; }
		}
		#endregion
	}
}
