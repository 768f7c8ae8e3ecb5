using System;
using System.Data;

namespace Com.EltaNex.Common.Db.Access
{
	/// <summary>Helps to manipulate a DataReader on a DBMS</summary>
	public class DbDataReader : IDataReader
	{
		/// <summary>[Constructor]</summary>
		/// <param name="dm">The DbManager</param>
		/// <param name="dr">The DataReader itself</param>
		/// <exception cref="System.ArgumentNullException">The instance is NULL</exception>
		public DbDataReader(IDbManager dm, IDataReader dr)
			: this(dm, null, dr) { }

		/// <summary>[Constructor]</summary>
		/// <param name="dm">The DbManager</param>
		/// <param name="cnct">The connection</param>
		/// <param name="dr">The DataReader itself</param>
		/// <exception cref="System.ArgumentNullException">The instance is NULL</exception>
		public DbDataReader(IDbManager dm, IDbConnection cnct, IDataReader dr)
		{
			// Only the reader is required; the manager is used only when a connection is owned, at
			// Close or Dispose.
			if (dr == null)
				throw new ArgumentNullException("data_reader");

			m_dbm = dm;

			m_conn = cnct;
			m_dr = dr;
		}

		#region Members

		private IDbManager m_dbm = null;

		/// <summary>A opened (pooling mode) connection</summary>
		private IDbConnection m_conn = null;

		/// <summary>The reader itself</summary>
		private IDataReader m_dr = null;

		#endregion Members

		#region IDataReader Members

		/// <summary>Returns the field's name</summary>
		/// <param name="i">The position (inside the current record)</param>
		/// <returns>The field's name</returns>
		public string GetName(int i)
		{
			return m_dr.GetName(i);
		}

		/// <summary>Returns the field's Dbms type</summary>
		/// <param name="i">The position (inside the current record)</param>
		/// <returns>The field's Dbms type</returns>
		public string GetDataTypeName(int i)
		{
			return m_dr.GetDataTypeName(i);
		}

		/// <summary>Returns the field's type</summary>
		/// <param name="i">The position (inside the current record)</param>
		/// <returns>The field's type</returns>
		public Type GetFieldType(int i)
		{
			return m_dr.GetFieldType(i);
		}

		/// <summary>Returns the field's value</summary>
		/// <param name="i">The position (inside the current record)</param>
		/// <returns>The field's value</returns>
		public object GetValue(int i)
		{
			return m_dr.GetValue(i);
		}

		public int GetValues(object[] values)
		{
			return m_dr.GetValues(values);
		}

		/// <summary>Returns the field's position (inside the current record)</summary>
		/// <param name="name">The field's name</param>
		/// <returns>The field's position (inside the current record)</returns>
		public int GetOrdinal(string name)
		{
			return m_dr.GetOrdinal(name);
		}

		/// <summary>Returns the field's value as a boolean</summary>
		/// <param name="i">The field's position (inside the current record)</param>
		/// <returns>The field's value</returns>
		public bool GetBoolean(int i)
		{
			return m_dr.GetBoolean(i);
		}

		/// <summary>Returns the field's value as a byte</summary>
		/// <param name="i">The field's position (inside the current record)</param>
		/// <returns>The field's value</returns>
		public byte GetByte(int i)
		{
			return m_dr.GetByte(i);
		}

		/// <summary>Returns the flow's value as byte array</summary>
		/// <remarks>The Dbms should know how to manage this operation for the given record
		/// (example: in a big blob field)</remarks>
		/// <param name="i">The flow's position (inside the current record</param>
		/// <param name="fieldOffset">The offset from the picked field</param>
		/// <param name="buffer">The result</param>
		/// <param name="bufferoffset">The offset to write inside the buffer</param>
		/// <param name="length">The max length of the block to pick</param>
		/// <returns>The real length</returns>
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return m_dr.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		}

		/// <summary>Returns the field's value as a character</summary>
		/// <param name="i">The field's position (inside the current record)</param>
		/// <returns>A character</returns>
		public char GetChar(int i)
		{
			return m_dr.GetChar(i);
		}

		/// <summary>Returns a block inside the field as a character array</summary>
		/// <param name="i">The field's position (inside the current record)</param>
		/// <param name="fieldoffset">The field's offset</param>
		/// <param name="buffer">The result</param>
		/// <param name="bufferoffset">The copy's offset</param>
		/// <param name="length">The copy's lenght</param>
		/// <returns>The real length</returns>
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return m_dr.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		}

		public Guid GetGuid(int i)
		{
			return m_dr.GetGuid(i);
		}

		public Int16 GetInt16(int i)
		{
			return m_dr.GetInt16(i);
		}

		public Int32 GetInt32(int i)
		{
			return m_dr.GetInt32(i);
		}

		public Int64 GetInt64(int i)
		{
			return m_dr.GetInt64(i);
		}

		public float GetFloat(int i)
		{
			return m_dr.GetFloat(i);
		}

		public double GetDouble(int i)
		{
			return m_dr.GetDouble(i);
		}

		public string GetString(int i)
		{
			return m_dr.GetString(i);
		}

		public decimal GetDecimal(int i)
		{
			return m_dr.GetDecimal(i);
		}

		public DateTime GetDateTime(int i)
		{
			return m_dr.GetDateTime(i);
		}

		/// <summary>Returns the field's value as another reader (a field can contain any type, 
		/// it depends on the Dbms)</summary>
		/// <param name="i">The field's position (inside the current record)</param>
		/// <returns>Another <D>IDataReader</D> instance</returns>
		public IDataReader GetData(int i)
		{
			return m_dr.GetData(i);
		}

		public bool IsDBNull(int i)
		{
			return m_dr.IsDBNull(i);
		}

		public int FieldCount
		{
			get { return m_dr.FieldCount; }
		}

		/// <summary>Returns the field's value as an object (a field can contain any type)</summary>
		/// <param name="i">The field's position (inside the current record)</param>
		/// <returns>The field's value</returns>
		public object this[int i]
		{
			get { return m_dr[i]; }
		}

		/// <summary>Returns the field's value as an object (a field can contain any type)</summary>
		/// <param name="name">The field's name</param>
		/// <returns>The field's value</returns>
		public object this[string name]
		{
			get { return m_dr[name]; }
		}

		/// <summary>Closes the reader and releases the pooled connection, if any</summary>
		public void Close()
		{
			// Close may be called only once: the inner reader is set to null, so a second call or
			// any later accessor throws NullReferenceException.
			m_dr.Close();
			m_dr = null;

			// The connection is released only after the reader is closed, so the next client never
			// receives a connection with an open reader.
			if(m_conn != null)
			{
				m_dbm.ReleaseConnection(m_conn);
				m_conn = null;
			}
		}

		/// <summary>Loads the next element (field set)</summary>
		/// <returns><D>True</D> = ok</returns>
		public bool NextResult()
		{
			return m_dr.NextResult();
		}

		/// <summary>Loads the next element (row)</summary>
		/// <remarks>This function MUST be called to get any data in the <D>DbReader</D></remarks>
		/// <returns><D>True</D> = ok</returns>
		public bool Read()
		{
			return m_dr.Read();
		}

		/// <summary>Returns the field's full description</summary>
		/// <returns>List of fields names which constitutes the current row</returns>
		public DataTable GetSchemaTable()
		{
			return m_dr.GetSchemaTable();
		}

		public int Depth
		{
			get { return m_dr.Depth; }
		}

		public bool IsClosed
		{
			// A reader already closed through Close or Dispose reports closed instead of
			// dereferencing null.
			get { return m_dr == null || m_dr.IsClosed; }
		}

		public int RecordsAffected
		{
			get { return m_dr.RecordsAffected; }
		}

		#endregion IDataReader Members

		#region IDisposable Members

		/// <summary>Closes the reader and releases the pooled connection, if any, to free resources</summary>
		public void Dispose()
		{
			// Unlike Close, Dispose checks for null first, so it can follow Close or run
			// repeatedly without error.
			if(m_dr != null)
			{
				m_dr.Close();
				m_dr = null;
			}

			if(m_conn != null)
			{
				m_dbm.ReleaseConnection(m_conn);
				m_conn = null;
			}
		}

		#endregion IDisposable Members
	}
}
