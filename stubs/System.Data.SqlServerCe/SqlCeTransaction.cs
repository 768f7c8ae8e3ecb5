// Stand-in for SQL Server Compact's SqlCeTransaction over a SQLite transaction. SQLite writes a
// commit through to the file before returning, so both commit modes do the same.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum CommitMode { Deferred = 0, Immediate = 1 }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        private readonly SqliteTransaction inner;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        internal SqliteTransaction Inner { get { return inner; } }

        public new SqlCeConnection Connection { get { return connection; } }

        protected override DbConnection DbConnection { get { return connection; } }

        public override IsolationLevel IsolationLevel { get { return inner.IsolationLevel; } }

        public override void Commit()
        {
            SqlCeConnection.TransactionEnded(this);
            SqlCeException.Wrap(() => { inner.Commit(); return 0; });
        }

        public void Commit(CommitMode mode)
        {
            Commit();
        }

        public override void Rollback()
        {
            SqlCeConnection.TransactionEnded(this);
            SqlCeException.Wrap(() => { inner.Rollback(); return 0; });
        }

        protected override void Dispose(bool disposing)
        {
            // a transaction left open is rolled back, as SQL CE does
            if (disposing)
            {
                SqlCeConnection.TransactionEnded(this);
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
