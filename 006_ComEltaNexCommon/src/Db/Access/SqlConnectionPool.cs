/*
 * Keeps one process-wide pool of open SQL Server connections on the generic ObjectPool, all opened
 * with the static ConnectionString, which must be set before the first connection is created. Its
 * ObjectPool overrides open a new connection in Create, accept one in Validate only while it is
 * Open, and close it in Expire, tracing rather than throwing on failure. GetConnection refuses to
 * hand out a connection once PoolSize has reached MaxSize, and ReturnConnection gives one back.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data;

namespace Com.EltaNex.Common.Db.Access
{
    /// <summary>
    /// Summary description for SqlConnectionPool
    /// </summary>
    public sealed class SqlConnectionPool: ObjectPool<SqlConnection>
    {
        public static readonly SqlConnectionPool Instance = new SqlConnectionPool();
        static string connectionString;

        private SqlConnectionPool()
        { }

        public static string ConnectionString { get { return connectionString; } set { connectionString = value; } }

        protected override SqlConnection Create()
        {
            SqlConnection newedCnx = new SqlConnection(connectionString);
            newedCnx.Open();
            return newedCnx;
        }

        protected override bool Validate(SqlConnection obj)
        {
            try
            {
                // A SqlException raised while reading State counts as invalid.
                return obj.State.Equals(ConnectionState.Open);
            }
            catch (SqlException)
            {
                return false;
            }
        }

        protected override void Expire(SqlConnection obj)
        {
            try
            {
                obj.Close();
            }
            catch (SqlException e)
            {
                Trace.WriteLine(string.Format("sqlpexp: {0}", e));
            }
        }

        public void ReturnConnection(SqlConnection connection)
        {
            ReturnObjectToPool(connection);
        }

        public SqlConnection GetConnection()
        {
            try
            {
                // The limit is checked before GetObjectFromPool, so a full pool fails at once with
                // its current size in the message.
                if (PoolSize >= MaxSize)
                    throw new Exception(string.Format("maximum pool ({0}) size reached", PoolSize));
                SqlConnection newedCtx = GetObjectFromPool();
                return newedCtx;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
