// Stand-in for SQL Server Compact's SqlCeParameter and SqlCeParameterCollection: plain holders
// that SqlCeCommand hands on to SQLite parameters.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter : DbParameter
    {
        private DbType dbType = DbType.Object;

        public SqlCeParameter() { }

        public SqlCeParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public SqlCeParameter(string name, DbType dbType)
        {
            ParameterName = name;
            DbType = dbType;
        }

        public SqlCeParameter(string name, SqlDbType sqlDbType)
        {
            ParameterName = name;
            DbType = ToDbType(sqlDbType);
        }

        internal bool DbTypeSet { get; private set; }

        public override DbType DbType
        {
            get { return dbType; }
            set { dbType = value; DbTypeSet = true; }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            dbType = DbType.Object;
            DbTypeSet = false;
        }

        private static DbType ToDbType(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.BigInt: return DbType.Int64;
                case SqlDbType.Binary: case SqlDbType.Image: case SqlDbType.VarBinary: case SqlDbType.Timestamp: return DbType.Binary;
                case SqlDbType.Bit: return DbType.Boolean;
                case SqlDbType.DateTime: case SqlDbType.SmallDateTime: return DbType.DateTime;
                case SqlDbType.Decimal: case SqlDbType.Money: case SqlDbType.SmallMoney: return DbType.Decimal;
                case SqlDbType.Float: return DbType.Double;
                case SqlDbType.Int: return DbType.Int32;
                case SqlDbType.Real: return DbType.Single;
                case SqlDbType.SmallInt: return DbType.Int16;
                case SqlDbType.TinyInt: return DbType.Byte;
                case SqlDbType.UniqueIdentifier: return DbType.Guid;
                default: return DbType.String;
            }
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return ((ICollection)items).SyncRoot; } }

        public override int Add(object value)
        {
            items.Add((SqlCeParameter)value);
            return items.Count - 1;
        }

        public SqlCeParameter Add(string name, object value)
        {
            SqlCeParameter p = new SqlCeParameter(name, value);
            items.Add(p);
            return p;
        }

        public override void AddRange(Array values)
        {
            foreach (object v in values)
                Add(v);
        }

        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as SqlCeParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as SqlCeParameter); }

        public override int IndexOf(string parameterName)
        {
            return items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { items.Insert(index, (SqlCeParameter)value); }
        public override void Remove(object value) { items.Remove(value as SqlCeParameter); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }

        protected override DbParameter GetParameter(int index) { return items[index]; }

        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }

        protected override void SetParameter(int index, DbParameter value) { items[index] = (SqlCeParameter)value; }

        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (SqlCeParameter)value; }
    }
}
