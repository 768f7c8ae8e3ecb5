/*
 * Keeps one shared pool of SQL Server Compact connections on top of the generic ObjectPool base.
 * Create opens each new connection from the static ConnectionString, so that string has to be set
 * before the first connection is needed. Validate counts a connection as usable only while it is
 * Open, and Expire closes and disposes it. Callers take connections with GetConnection and give
 * them back with ReturnConnection.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;


namespace Com.EltaNex.Common.Db.Access
{
    public sealed class SqlCeConnectionPool : ObjectPool<SqlCeConnection>
    {
        public static readonly SqlCeConnectionPool Instance = new SqlCeConnectionPool();

        /// <summary>
        /// Static and shared by every connection the pool creates; changing it affects only
        /// connections created afterwards.
        /// </summary>
        private static string connectionString;

        SqlCeConnectionPool()
        {
        }

        public static string ConnectionString
        {
            get{return connectionString ;}
            set{connectionString = value;}
        }

        protected override SqlCeConnection Create()
        {
            // Opening here means every connection enters the pool already Open, which is the state
            // Validate requires.
            SqlCeConnection cn = new SqlCeConnection(connectionString);
            cn.Open();
            return cn;
        }

        protected override bool Validate(SqlCeConnection obj)
        {
            try
            {
                // A connection that was closed or broken while pooled reports a state other than
                // Open, so it fails validation.
                return (obj.State.Equals(ConnectionState.Open));
            }
            catch (SqlCeException)
            {
                return false;
            }
        }

        protected override void Expire(SqlCeConnection obj)
        {
            try
            {
                obj.Close();
                obj.Dispose();
                obj = null;
            }
            catch (SqlCeException)
            {
            }
        }

        public void ReturnConnection(SqlCeConnection connection)
        {
            ReturnObjectToPool(connection);
        }

        public SqlCeConnection GetConnection()
        {
            try
            {
                // Taking the base lock makes the size check and the fetch one step, so two callers
                // cannot both pass the check at the limit.
                lock (_syncLock)
                {
                    // For example, with MaxSize 10 and PoolSize 10 the call throws instead of
                    // returning a connection.
                    if (PoolSize >= MaxSize)
                    {
                        throw new Exception(string.Format("maximum pool ({0}) size reached", PoolSize));
                    }

                    return GetObjectFromPool();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
