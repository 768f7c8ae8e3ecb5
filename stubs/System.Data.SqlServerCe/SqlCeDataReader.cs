// Stand-in for SQL Server Compact's SqlCeDataReader over a SQLite reader. Values come back in
// the types SQL CE gives: an integer result of an expression (COUNT(*) and the like, which has no
// declared column type in SQLite) is an int, and a uniqueidentifier is a Guid.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader inner;
        private readonly CommandBehavior behavior;
        private readonly SqlCeConnection connection;

        internal SqlCeDataReader(SqliteDataReader inner, CommandBehavior behavior, SqlCeConnection connection)
        {
            this.inner = inner;
            this.behavior = behavior;
            this.connection = connection;
        }

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override bool Read() { return SqlCeException.Wrap(() => inner.Read()); }
        public override bool NextResult() { return SqlCeException.Wrap(() => inner.NextResult()); }

        public override void Close()
        {
            inner.Close();
            if ((behavior & CommandBehavior.CloseConnection) != 0 && connection != null)
                connection.Close();
        }

        public override object GetValue(int ordinal)
        {
            object v = SqlCeException.Wrap(() => inner.GetValue(ordinal));
            if (v is long && string.IsNullOrEmpty(inner.GetDataTypeName(ordinal)))
            {
                long l = (long)v;
                if (l >= int.MinValue && l <= int.MaxValue)
                    return (int)l;
            }
            return v;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, (behavior & CommandBehavior.CloseConnection) != 0); }

        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return (string)GetValue(ordinal); }

        public override Guid GetGuid(int ordinal)
        {
            object v = GetValue(ordinal);
            if (v is Guid)
                return (Guid)v;
            if (v is byte[] && ((byte[])v).Length == 16)
                return new Guid((byte[])v);
            if (v is string)
                return new Guid((string)v);
            throw new InvalidCastException(string.Format("Column {0} holds no uniqueidentifier.", ordinal));
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = GetValue(ordinal) as byte[];
            if (data == null)
                throw new InvalidCastException(string.Format("Column {0} holds no binary data.", ordinal));
            if (buffer == null)
                return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = GetString(ordinal);
            if (buffer == null)
                return s.Length;
            int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }
}
