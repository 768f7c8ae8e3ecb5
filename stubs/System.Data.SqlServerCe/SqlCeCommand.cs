// Stand-in for SQL Server Compact's SqlCeCommand: runs the given SQL, translated where it uses a
// T-SQL form SQLite lacks (SqlCeTranslator), on the connection's SQLite file.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
            : this(commandText, connection)
        {
            this.transaction = transaction;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        public new SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        public new SqlCeTransaction Transaction
        {
            get { return transaction; }
            set { transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; }
        }

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand c = Build())
                return SqlCeException.Wrap(() => c.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (SqlCeDataReader r = ExecuteReader())
                return r.Read() ? r.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return (SqlCeDataReader)ExecuteDbDataReader(behavior);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            SqliteCommand c = Build();
            SqliteDataReader r = SqlCeException.Wrap(() => c.ExecuteReader(behavior));
            return new SqlCeDataReader(r, behavior, connection);
        }

        private SqliteCommand Build()
        {
            if (connection == null || connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            if (string.IsNullOrEmpty(CommandText))
                throw new InvalidOperationException("The command text was not set.");
            // a command of this thread joins the transaction it holds open on the file (SqlCeConnection)
            SqlCeTransaction t = transaction ?? SqlCeConnection.OpenTransaction(connection);
            SqliteCommand c = (t != null ? t.Connection : connection).Inner.CreateCommand();
            c.CommandText = SqlCeTranslator.Translate(CommandText);
            if (t != null)
                c.Transaction = t.Inner;
            foreach (SqlCeParameter p in parameters)
            {
                SqliteParameter sp = new SqliteParameter(p.ParameterName, p.Value ?? DBNull.Value);
                if (p.DbTypeSet)
                    sp.DbType = p.DbType;
                c.Parameters.Add(sp);
            }
            return c;
        }
    }
}
