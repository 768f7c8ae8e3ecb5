/*
 * Implements IDbManager on SQL Server Compact, drawing every connection from one static
 * SqlCeConnectionPool shared by all instances. InitDBLayer must run first: until it sets the pool,
 * GetConnection throws, and FreeResources returns the manager to that state. Callers either open a
 * transaction with StartActivity and finish it with CompleteActivity or AbortActivity, which give
 * the connection back to the pool, or pass a null transaction to the Execute methods, which borrow
 * a pooled connection per call. The Execute methods build commands through CreateCommand, usually
 * with parameters from GetDbParameter, and retry a failed command by calling themselves with a
 * smaller count.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.TimeService;


namespace Com.EltaNex.Common.Db.Access
{
	/// <summary>
	/// Description résumée de SqlCeDbManager.
	/// </summary>
	public class SqlCeDbManager : IDbManager
	{

		/// <summary>
		/// Assert the state of the class
		/// </summary>
		private static void AssertState()
		{
            // Performs no check; the activity methods call it before they touch a transaction.
            return;
		}

        #region Interface

        public bool TestConnection()
        {
            throw new NotImplementedException(); 
        }

        public void StartDatabase()
        {
        }

        // Release the connection
        public void ReleaseConnection(IDbConnection connection)
        {
            if (connection == null)
                return;

            // Locking on the connection itself serialises the return with StartActivity, which
            // holds the same lock while it begins a transaction.
            lock (connection)
            {
                CloseConnection(connection);
            }
        }

        // Close the connection
        static void CloseConnection(IDbConnection connection)
        {
            // With no pool (before InitDBLayer or after FreeResources) the connection is simply
            // not returned.
            if (pool != null)
                pool.ReturnConnection((SqlCeConnection)connection);
        }



        // Start database activity
        public IDbTransaction StartActivity()
        {
            return StartActivity(IsolationLevel.ReadCommitted);
        }

        // Change database to level of isolation il
        public IDbTransaction StartActivity(IsolationLevel il)
        {
            AssertState();

            // The connection stays checked out after the transaction begins; only CompleteActivity
            // or AbortActivity return it, reaching it through the transaction's Connection.
            IDbConnection connection = GetConnection();

            lock (connection)
            {
                try
                {
                    IDbTransaction tr = connection.BeginTransaction(il);
                    return tr;
                }
                catch
                {
                    // A connection that cannot begin a transaction goes back to the pool (which
                    // drops it once it is no longer open).
                    ReleaseConnection(connection);
                    throw;
                }
            }
        }


        // Complete current activity
        public void CompleteActivity(IDbTransaction t)
        {
            if (t == null)
                return;

            AssertState();

            IDbConnection connection;
            // The connection is read from the transaction before committing, so it can still be
            // returned to the pool afterwards.
            Assert.IsValid(connection = t.Connection);
            
            try
            {

                // Commit the transaction.
                SqlCeTransaction trans = t as SqlCeTransaction;
                // A SQL Server Compact transaction is committed with CommitMode.Immediate, which
                // flushes to the database file at once; other IDbTransaction types use their plain
                // Commit.
                if (trans != null)
                    trans.Commit(CommitMode.Immediate);
                else
                    t.Commit();


            }

            catch (Exception e)
            {
                // Commit failures are traced and passed on to the caller, whose AbortActivity
                // rolls back and returns the connection.
                Trace.WriteLine(string.Format(" \n\n\t > Complete activity Error: {0} \n", e));
                throw;
            }
            // Reached only after a successful commit; on failure the connection stays checked out
            // until AbortActivity returns it.
            CloseConnection(connection);
        }



        // Abort current activity
        public void AbortActivity(IDbTransaction t)
        {
            if (t == null)
                return;

            AssertState();

            IDbConnection connection;
            Assert.IsValid(connection = t.Connection);

            try
            {

				t.Rollback();


            }

            catch (Exception e)
            {
                // Rollback failures are only traced.
                Trace.WriteLine(string.Format(" \n\n\t > Abort activity Error: {0} \n", e));
            }
            finally
            {
                // The connection goes back to the pool even when the rollback fails.
                CloseConnection(connection);
            }

        }


        // Is connection is valid ?
        public bool IsValid(IDbConnection cnct)
        {
            if (cnct == null)
                return false;

            // Only Open passes; a closed, broken or still-connecting connection counts as invalid.
            return cnct.State == ConnectionState.Open;
        }


        // Is transaction t is valid ?
        public bool IsValid(IDbTransaction t)
        {
            if (t == null)
                return false;

            return IsValid(t.Connection);
        }


        // Create command from connection with operation
        public IDbCommand CreateCommand(object t, string ope, params IDbDataParameter[] pl)
        {
            IDbCommand command;

            // t may be a connection or a transaction; a transaction-bound command also needs that
            // transaction's connection, cast to SqlCeConnection.
            if (t is SqlCeConnection)
            {
                SqlCeCommand c = new SqlCeCommand(ope, (SqlCeConnection)t);
                command = c;
                Assert.Create(c);
            }
            else
                if (t is SqlCeTransaction)
                {

                    SqlCeCommand c = new SqlCeCommand(ope, (SqlCeConnection)((SqlCeTransaction)t).Connection, (SqlCeTransaction)t);
                    command = c;
                    Assert.Create(c);
                }
                else
                    throw new ArgumentException("connection_or_transaction_expected");

            // A null parameter array yields a command with no parameters.
            if (pl == null)
                return command;

			foreach (IDbDataParameter p in pl)
			{
				Assert.IsValid(p);

                // Parameters are matched by name: if pl holds two entries named @id, the second
                // replaces the first at the same index instead of being added as a duplicate.
                int startPos;
                
                // first check if the parameter has been already set
                if((startPos = command.Parameters.IndexOf(p.ParameterName)) == -1)
                    command.Parameters.Add(p);
                else
                    command.Parameters[startPos] = p;
			}


            return command;
        }


        // Execute non query simple of operation ope 
        // the operation must not return a result
        // returns the row's count inserted or affected
        // nbRetry = 0 don't retry, nbRetry = n retry until nbRetry = 0
        public int ExecuteNonQuerySimple(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
        {
			// c is non-null only when this call borrowed its own connection; the catch and finally
			// blocks release only that one, never the connection of a caller's transaction.
			IDbConnection c = null;
			IDbCommand com = null;

            Assert.String(ope, "ope");
            Assert.Argument(pl, "pl");

            try
            {
                // With a transaction the command joins it and the transaction keeps its
                // connection; without one, a pooled connection is borrowed for this command alone.
                if (t != null)
                {
                    com = CreateCommand(t, ope, pl);
                    return com.ExecuteNonQuery();
                }
                else
                {
                    c = GetConnection();

                    com = CreateCommand(c, ope, pl);

                    return com.ExecuteNonQuery();
                }
            }

            catch (Exception e)
            {

                // Native error 25016 becomes DuplicatedDataException at once, with no retry; the
                // borrowed connection is still released by the finally block because c has not
                // been cleared on this path.
                int nErrNumber = -1;
                if (e is SqlCeException)
                    nErrNumber = ((SqlCeException)e).NativeError;
                if (nErrNumber == 25016)
                    throw new DuplicatedDataException(e);


                if (
                    (t != null) && 
                    (e is SqlCeException) &&
                    (e is ManagerClosedException)
                    ) {

                    nbRetry = 0;

                }


                // Detaching the parameters from the failed command lets the retry add the same
                // objects from pl to a fresh command.
                if ((com != null) && (com.Parameters != null))
                    com.Parameters.Clear();		// clear parameters ...

				if (c != null)
				{
					ReleaseConnection(c);
					// Clearing c keeps the finally block from returning the same connection to the
					// pool a second time.
					c = null;
				}

                // if nbretry <> 0 then retry
                if (nbRetry > 0)
                {
                    // Only an attempt made with nbRetry 3 logs a stack trace; the other retries
                    // log the error alone, and only when DebugMode is on.
                    if (nbRetry == 3)
                        Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format("DB Error in execute nqs [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}\r\nStackTrace:\r\n{4}", nbRetry, ope, t, e, new StackTrace(true)));
                    else
                        Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format("DB Error in execute nqs [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}", nbRetry, ope, t, e));

                    Thread.Sleep(250);
                    // Each retry recurses with one less: nbRetry 3 gives at most four attempts
                    // with three 250 ms pauses, and the last failure throws "DB error" wrapping
                    // only that final exception.
                    return ExecuteNonQuerySimple(t, --nbRetry, ope, pl);
                }
                else
                {

                    
                    throw new Exception("DB error", e);
                }

            }

            finally
            {
                if (c != null)
                    ReleaseConnection(c);
            }
        }



        // Execute scalar operation ope 
        // the operation can return a result
        // nbRetry = 0 don't retry, nbRetry = n retry until nbRetry = 0
        // parameters can be given
        public object ExecuteScalar(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
        {
			// Follows the same connection ownership and retry scheme as ExecuteNonQuerySimple,
			// without the duplicate-key translation; the result is the first column of the first
			// row.
			IDbConnection c = null;
			IDbCommand com = null;

            Assert.String(ope, "ope");
            Assert.Argument(pl, "pl");
            
            try
            {
                if (t != null)
                {
                    com = CreateCommand(t, ope, pl);

                    return com.ExecuteScalar();
                }
                else
                {
                    c = GetConnection();

                    com = CreateCommand(c, ope, pl);

                    return com.ExecuteScalar();
                }
            }

            catch (Exception e)
            {

                if (
                    (t != null) &&
                    (e is SqlCeException) &&
                    (e is ManagerClosedException)
                    ) {

                    nbRetry = 0;

				}


                if ((com != null) && (com.Parameters != null))
                    com.Parameters.Clear();		// clear parameters ...

                if (c != null)
                {
                    ReleaseConnection(c);
                    c = null;
                }

                // if nbretry <> 0 then retry
                if (nbRetry > 0)
                {
                    if (nbRetry == 3)
                        Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format(
                        "DB Error in execute scalar [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}\r\nStackTrace:\r\n{4}", nbRetry, ope, t, e, new StackTrace(true)));
                    else
                        Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format(
                        "DB Error in execute scalar [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}", nbRetry, ope, t, e));

                    Thread.Sleep(250);
                    return ExecuteScalar(t, --nbRetry, ope, pl);
                }
                else
                {
                    throw new Exception("DB error", e);
                }
            }

            finally
            {
                if (c != null)
                    ReleaseConnection(c);
            }
        }



        // Execute operation ope as data reader
        // the reader can be unopened
        // nbRetry = 0 don't retry, nbRetry = n retry until nbRetry = 0
        // parameters can be given
        public DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
        {
			// No finally block releases the connection here: on success it is handed to the
			// DbDataReader together with this manager, and only the catch block returns it on
			// failure.
			IDbConnection c = null;
			IDbCommand com  = null;

            // pl is not asserted in this overload, so a null array reaches CreateCommand, which
            // then adds no parameters.
            Assert.String(ope, "ope");

            try
            {
                if (t != null)
                {
                    com = CreateCommand(t, ope, pl);
                    // A transaction-bound reader is built without a connection, since that
                    // connection belongs to the transaction.
                    return new DbDataReader(this, com.ExecuteReader());
                }
                else
                {
                    c = GetConnection();

                    com = CreateCommand(c, ope, pl);
                    IDataReader dataReader = com.ExecuteReader();
                    return new DbDataReader(this, c, dataReader);
                }
            }

            catch (Exception e)
            {
                if (
                    (t != null) &&
                    (e is SqlCeException) &&
                    (e is ManagerClosedException)
                    ) {

                    nbRetry = 0;

				}

                if ((com != null) && (com.Parameters != null))
                    com.Parameters.Clear();		// clear parameters ...

                if (c != null)
                    ReleaseConnection(c);

                // if nbretry <> 0 then retry
                if (nbRetry > 0)
                {
                    if (nbRetry == 3)
                        Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format(
                        "DB Error in execute reader [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}\r\nStackTrace:\r\n{4}", nbRetry, ope, t, e, new StackTrace(true)));
                    else
                        Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format(
                        "DB Error in execute reader [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}", nbRetry, ope, t, e));

                    Thread.Sleep(250);
                    // Retries recurse as in ExecuteNonQuerySimple: nbRetry n gives up to n + 1
                    // attempts 250 ms apart.
                    return ExecuteReader(t, --nbRetry, ope, pl);
                }
                else
                {
                    throw new Exception("DB error", e);
                }
            }
        }


        // Execute operation ope as data reader
        // the reader can be unopened
        // nbRetry = 0 don't retry, nbRetry = n retry until nbRetry = 0
        // parameters can be given
        public DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, CommandBehavior cb, params IDbDataParameter[] pl)
        {
			// Matches the previous overload except that cb is passed to ExecuteReader and pl is
			// asserted.
			IDbConnection c = null;
			IDbCommand com  = null;

			Assert.String(ope, "ope");
			Assert.Argument(pl, "pl");

			try
			{
				if (t != null)
				{
					com = CreateCommand(t, ope, pl);
					return new DbDataReader(this, com.ExecuteReader(cb));
				}
				else
				{
					c = GetConnection();

					com = CreateCommand(c, ope, pl);
					return new DbDataReader(this, c, com.ExecuteReader(cb));
				}
			}

			catch (Exception e)
			{

                if (
                    (t != null) &&
                    (e is SqlCeException) &&
                    (e is ManagerClosedException)
                    ) {

                    nbRetry = 0;

				}

				if ((com != null) && (com.Parameters != null))
					com.Parameters.Clear();		// clear parameters ...

				if (c != null)
					ReleaseConnection(c);

                // if nbretry <> 0 then retry
                if (nbRetry > 0)
                {
                    Trace.WriteLineIf(Com.EltaNex.Common.Global.Data.DebugMode, string.Format(
                    "DB Error in execute reader [retry={0}] : \nRequest: {1}\nTransaction: {2}\n{3}", nbRetry, ope, t, e));

                    // This overload retries straight away, with no pause between attempts and no
                    // stack trace in the log.
                    return ExecuteReader(t, --nbRetry, ope, cb, pl);
                }
                else
                {
                    throw new Exception("DB error", e);
                }
            }
		}


		/// <summary>
		/// Maps a value to a SqlCeParameter: null becomes DBNull.Value, DateTime, Guid and byte
		/// arrays get explicit types, and anything else lets SqlCeParameter infer its type from the
		/// value.
		/// </summary>
		public IDbDataParameter GetDbParameter(string name, object value)
		{

			if (value == null)
			{
				return new SqlCeParameter(name, DBNull.Value);
			}

			SqlCeParameter p;

			if (value is DateTime)
			{
				p = new SqlCeParameter(name, SqlDbType.DateTime);
				// Dates earlier than TimeManager.MinInvalid are raised to it: CompareTo is
				// positive only when MinInvalid is later than value, so a date at or after
				// MinInvalid is kept unchanged.
				p.Value = TimeManager.MinInvalid.CompareTo(value) > 0 ? TimeManager.MinInvalid : value;
				p.Direction = ParameterDirection.Input;
			}
            else
                if (value is Guid)
                {
                    p = new SqlCeParameter(name, DbType.Guid);
                    p.Value = value;
                    p.Direction = ParameterDirection.Input;
                }
                else
                    if (value is Byte[])
                    {
                        p = new SqlCeParameter(name, DbType.Binary);
                        p.Value = value;
                        p.Direction = ParameterDirection.Input;
                    }
                    else
                        p = new SqlCeParameter(name, value);

            return p;
		}








        public void InitDBLayer(int ps, string cp)
        {
            // The connection string is stored and given to the pool before Instance is fetched and
            // Init runs, so the pool already has it when it initialises.
            connectionString = cp;

            SqlCeConnectionPool.ConnectionString = connectionString;

            pool = SqlCeConnectionPool.Instance;
            pool.Init();

        }


        // Create database file and connection String
        private static string CreateDatabase(string dbFile, bool force)
        {
            // With force, an existing file is deleted so the engine below creates a new empty
            // database; without force, an existing file is kept and only the connection string is
            // built.
            if (File.Exists(dbFile) && force)
                File.Delete(dbFile);

            // The path is quoted inside the data source so that spaces in it do not break the
            // connection string.
            string cs = string.Format(@"Data Source = ""{0}""", dbFile);

            //  Create database itself
            using (SqlCeEngine en = new SqlCeEngine(cs))
            {
                if (!File.Exists(dbFile))
                    en.CreateDatabase();
            }

            return cs;
        }


		public void FreeResources()
		{
			if (pool != null)
			{
				pool.Dispose();
			}

			// With the static pool cleared, GetConnection throws "not_initialized" and
			// CloseConnection skips returns until InitDBLayer runs again.
			pool = null;
        }

        #endregion



        /// <summary>
        /// The connection pool to the db.
        /// </summary>
        private static SqlCeConnectionPool pool = null;

        /// <summary>
        /// The connection string to the db.
        /// </summary>
        private static string connectionString;



        /// <summary>
        /// Construction d'accès Sql SGBDD SQLCE.
        /// </summary>
        public SqlCeDbManager() {
		}

        // Get new connection
        public IDbConnection GetConnection() {
            if (pool == null)
                throw new Exception("not_initialized");
            return pool.GetConnection();
        }






        /// <summary>
        /// Gets or sets the pool size.
        /// </summary>
        /// <value>The size of the pool.</value>
        public int PoolSize
        {
            get
            {
                throw new NotImplementedException("PoolSize property is not implemented for SQL Server Compact Edition");
            }
            set
            {
                throw new NotImplementedException("PoolSize property is not implemented for SQL Server Compact Edition");
            }
        }
    }
}
