// Stand-in for SQL Server Compact's SqlCeException: carries SQL CE's native error number, mapped
// from the SQLite error underneath where the two mean the same.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public sealed class SqlCeException : DbException
    {
        // SQL CE native error numbers
        internal const int DUPLICATE_VALUE = 25016;
        internal const int CORRUPT = 25017;
        internal const int INVALID_PASSWORD = 25028;
        internal const int FILE_NOT_FOUND = 25046;
        internal const int LOCK_TIMEOUT = 25090;
        internal const int FILE_EXISTS = 25114;
        internal const int PARSE_ERROR = 25501;

        private readonly int nativeError;

        public SqlCeException(int nativeError, string message)
            : this(nativeError, message, null)
        {
        }

        public SqlCeException(int nativeError, string message, Exception inner)
            : base(message, inner)
        {
            this.nativeError = nativeError;
        }

        public int NativeError
        {
            get { return nativeError; }
        }

        internal static SqlCeException From(SqliteException e)
        {
            int code;
            switch ((int)e.ErrorCode)
            {
                case 19: code = DUPLICATE_VALUE; break;     // SQLITE_CONSTRAINT
                case 11:                                     // SQLITE_CORRUPT
                case 26: code = CORRUPT; break;              // SQLITE_NOTADB
                case 5:                                      // SQLITE_BUSY
                case 6: code = LOCK_TIMEOUT; break;          // SQLITE_LOCKED
                case 14: code = FILE_NOT_FOUND; break;       // SQLITE_CANTOPEN
                // Any other SQLite error reports the parse-error number here, where SQL CE would
                // give its own specific error.
                default: code = PARSE_ERROR; break;
            }
            return new SqlCeException(code, e.Message, e);
        }

        internal static T Wrap<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch (SqliteException e)
            {
                throw From(e);
            }
        }
    }
}
