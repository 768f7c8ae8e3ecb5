// Stand-in for SQL Server Compact's SqlCeConnection (no package serves SQL CE for Mono): one
// database file is one SQLite file opened through Mono.Data.Sqlite. A database created with a
// password keeps its hash in a table of its own; opening it with another password (or none) is
// refused with SQL CE's native error 25028, as SQL CE does. The data itself is not encrypted.
// SQL CE locks rows, SQLite the file: a thread holding a transaction open on one connection that
// writes through another connection to the same file would wait on itself. So while a thread holds
// a transaction open, its commands without a transaction on other connections to that file run in
// that transaction (they see its rows and are rolled back with it, where SQL CE would keep them).
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        internal const string PasswordTable = "__sqlce_password";

        private string connectionString;
        private SqliteConnection inner;

        // per thread: the file (full path) -> the transaction this thread holds open on it
        [ThreadStatic]
        private static Dictionary<string, SqlCeTransaction> openTransactions;

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        public override string Database { get { return string.Empty; } }

        public override string DataSource { get { return Settings(connectionString).Path; } }

        public override string ServerVersion { get { return "3.5.8080.0"; } }

        public override ConnectionState State
        {
            get { return inner == null ? ConnectionState.Closed : inner.State; }
        }

        internal SqliteConnection Inner { get { return inner; } }

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");
            ConnectionSettings cs = Settings(connectionString);
            if (!File.Exists(cs.Path))
                throw new SqlCeException(SqlCeException.FILE_NOT_FOUND, string.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", cs.Path));
            inner = OpenFile(cs.Path);
            try
            {
                CheckPassword(inner, cs.Password);
            }
            catch
            {
                inner.Dispose();
                inner = null;
                throw;
            }
        }

        public override void Close()
        {
            if (inner != null)
            {
                inner.Dispose();
                inner = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return (SqlCeTransaction)BeginDbTransaction(isolationLevel);
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.ReadCommitted);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("The connection is not open.");
            // every transaction takes the file's write lock as it begins (SQLite's Serializable, "BEGIN
            // IMMEDIATE"), waiting for it as long as a writer does: in WAL mode a transaction that has read
            // can no longer write once another connection has committed (its snapshot is stale, waiting
            // does not help), where SQL CE's row locks let it through
            SqlCeTransaction t = new SqlCeTransaction(this, SqlCeException.Wrap(() => inner.BeginTransaction(IsolationLevel.Serializable)));
            if (OpenTransaction(this) == null)
                openTransactions[FileKey()] = t;
            return t;
        }

        /// <summary>
        /// The transaction this thread holds open on another connection to the same file, or null.
        /// </summary>
        internal static SqlCeTransaction OpenTransaction(SqlCeConnection c)
        {
            if (openTransactions == null)
                openTransactions = new Dictionary<string, SqlCeTransaction>();
            SqlCeTransaction t;
            string key = c.FileKey();
            if (!openTransactions.TryGetValue(key, out t))
                return null;
            if (t.Inner.Connection == null || t.Connection.State != ConnectionState.Open)
            {
                // committed, rolled back or closed meanwhile
                openTransactions.Remove(key);
                return null;
            }
            return t.Connection == c ? null : t;
        }

        internal static void TransactionEnded(SqlCeTransaction t)
        {
            SqlCeTransaction open;
            string key = t.Connection.FileKey();
            if (openTransactions != null && openTransactions.TryGetValue(key, out open) && open == t)
                openTransactions.Remove(key);
        }

        private string FileKey()
        {
            return Path.GetFullPath(Settings(connectionString).Path);
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(null, this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        #region database file helpers (shared with SqlCeEngine)

        internal static SqliteConnection OpenFile(string path)
        {
            // a writer waits for the file lock as long as SQL CE's default lock timeout (2 s), then
            // fails (25090); in WAL mode readers and a writer on other connections go on side by side
            SqliteConnection c = new SqliteConnection(string.Format("Data Source={0};Version=3;Default Timeout=2;Journal Mode=WAL", path));
            SqlCeException.Wrap(() => { c.Open(); return 0; });
            return c;
        }

        internal static void CheckPassword(SqliteConnection c, string password)
        {
            string stored;
            try
            {
                using (SqliteCommand cmd = c.CreateCommand())
                {
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='" + PasswordTable + "'";
                    if (cmd.ExecuteScalar() == null)
                        return;
                    cmd.CommandText = "SELECT hash FROM " + PasswordTable;
                    stored = cmd.ExecuteScalar() as string;
                }
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
            if (stored != null && stored != Hash(password ?? string.Empty))
                throw new SqlCeException(SqlCeException.INVALID_PASSWORD, "The specified password does not match the database password.");
        }

        internal static void SetPassword(SqliteConnection c, string password)
        {
            using (SqliteCommand cmd = c.CreateCommand())
            {
                cmd.CommandText = "DROP TABLE IF EXISTS " + PasswordTable;
                cmd.ExecuteNonQuery();
                if (string.IsNullOrEmpty(password))
                    return;
                cmd.CommandText = "CREATE TABLE " + PasswordTable + " (hash nvarchar(64))";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO " + PasswordTable + " (hash) VALUES (@h)";
                cmd.Parameters.Add(new SqliteParameter("@h", Hash(password)));
                cmd.ExecuteNonQuery();
            }
        }

        private static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes("SqlCe:" + password)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        internal struct ConnectionSettings
        {
            public string Path;
            public string Password;
        }

        /// <summary>
        /// Reads the keys SQL CE knows from a connection string: "Data Source" and "Password"
        /// ("Pwd", "SSCE:Database Password"); values may be quoted, empty parts are skipped and
        /// the other keys (sizes, modes) have nothing to do over SQLite.
        /// </summary>
        internal static ConnectionSettings Settings(string connectionString)
        {
            ConnectionSettings cs = new ConnectionSettings();
            foreach (KeyValuePair<string, string> kv in Parse(connectionString ?? string.Empty))
            {
                string key = kv.Key.ToLowerInvariant();
                if (key == "data source" || key == "datasource" || key == "ssce:data source")
                    cs.Path = kv.Value;
                else if (key == "password" || key == "pwd" || key == "ssce:database password")
                    cs.Password = kv.Value;
            }
            if (string.IsNullOrEmpty(cs.Path))
                throw new ArgumentException("The connection string holds no Data Source.");
            return cs;
        }

        private static IEnumerable<KeyValuePair<string, string>> Parse(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                int eq = s.IndexOf('=', i);
                int semi = s.IndexOf(';', i);
                if (eq < 0 || (semi >= 0 && semi < eq))
                {
                    // empty or key-only part
                    if (semi < 0)
                        yield break;
                    i = semi + 1;
                    continue;
                }
                string key = s.Substring(i, eq - i).Trim();
                i = eq + 1;
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
                StringBuilder value = new StringBuilder();
                if (i < s.Length && (s[i] == '"' || s[i] == '\''))
                {
                    char q = s[i++];
                    while (i < s.Length)
                    {
                        if (s[i] == q)
                        {
                            // a doubled quote stands for itself
                            if (i + 1 < s.Length && s[i + 1] == q) { value.Append(q); i += 2; continue; }
                            i++;
                            break;
                        }
                        value.Append(s[i++]);
                    }
                    int next = s.IndexOf(';', i);
                    i = next < 0 ? s.Length : next + 1;
                    yield return new KeyValuePair<string, string>(key, value.ToString());
                }
                else
                {
                    int next = s.IndexOf(';', i);
                    string v = next < 0 ? s.Substring(i) : s.Substring(i, next - i);
                    i = next < 0 ? s.Length : next + 1;
                    yield return new KeyValuePair<string, string>(key, v.Trim());
                }
            }
        }

        #endregion
    }
}
