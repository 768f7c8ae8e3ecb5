namespace Com.EltaNex.Common.Db.Access {
   using System;
   using System.Data;
   using System.Data.SqlClient;
   using System.Data.SqlServerCe;
   using System.Diagnostics;
   using System.IO;
   using System.Threading;
   using Com.EltaNex.Common;
   using Com.EltaNex.Common.Global;
   using Com.EltaNex.Common.ToolBox;
   using Com.EltaNex.Common.Localization;
   using Com.EltaNex.Common.TimeService;
   using CeLib.SQLServer;

   /// <summary>
   /// Implementation of a manager for Sql Server Express
   /// </summary>
   public sealed class SqlDbManager : IDbManager {

      /// <summary>
      /// The pool is static, so every SqlDbManager instance shares it; InitDBLayer and
      /// FreeResources affect them all.
      /// </summary>
      private static SqlConnectionPool     m_pool = null;
      /// <summary>
      /// Only stored and returned by PoolSize; InitDBLayer does not read it, so setting it does not
      /// resize the pool.
      /// </summary>
      private static int                  m_pool_size;

      /// <summary>
      /// Verify internal state of the object
      /// </summary>
      private static void AssertState() {
         // A null pool means InitDBLayer has not run yet or FreeResources has since cleared it.
         if (m_pool == null)
            throw new ManagerClosedException(LocalizedString.Get("uninitialized_object", typeof(SqlDbManager).FullName));
      }

      /// <summary>Start a new transaction. Transaction isolation level==IsolationLevel.ReadUncommitted</summary>
      public IDbTransaction StartActivity() {
         // With ReadUncommitted, reads inside the transaction can see rows that other transactions
         // have not committed yet.
         return StartActivity(IsolationLevel.ReadUncommitted);
      }


      /// <summary>
      /// Start a new transaction
      /// </summary>
      /// <param name="il">the isolation level for the transaction</param>
      public IDbTransaction StartActivity(IsolationLevel il) {

         AssertState();

         // The transaction owns this pooled connection until CompleteActivity or AbortActivity
         // hands it back to the pool.
         IDbConnection cnct = GetConnection();
         lock(cnct)
            try {
               return cnct.BeginTransaction(il);
            } catch {
               // A connection that cannot begin a transaction goes back to the pool (which drops
               // it once it is no longer open).
               ReleaseConnection(cnct);
               throw;
            }
      }


      /// <summary>
      /// Return a valid active connection to the database.
      /// It is the responsibility of the client to release the connection
      /// with an explicit call to ReleaseConnection()
      /// </summary>
      public IDbConnection GetConnection() {
         // Unlike StartActivity, this does not call AssertState, so before InitDBLayer it fails
         // with a NullReferenceException rather than ManagerClosedException.
         IDbConnection cnct = m_pool.GetConnection();
         return cnct;
      }


      /// <summary>
      /// Close a specific connection
      /// </summary>
      private static void CloseConnection(IDbConnection connection) {
         // The cast means only SqlConnection objects can be returned; any other IDbConnection
         // throws InvalidCastException.
         m_pool.ReturnConnection((SqlConnection)connection);
      }


      /// <summary>
      /// Test connection
      /// </summary>
      public bool TestConnection() {

         IDbConnection cnct = null;

         try {
            // This opens a fresh connection outside the pool, so it works before InitDBLayer and
            // leaves the pool untouched. It tests the connection string InitDBLayer gives the pool,
            // the default one before that.
            cnct = new SqlConnection(SqlConnectionPool.ConnectionString ?? DbManager.ConnectionString);
            cnct.Open();
            return true;
         } catch (Exception) {
            // Any failure, including a bad connection string, is reported as false rather than
            // thrown.
            return false;
         } finally {
            if (cnct != null)
               cnct.Dispose();
         }
      }

      /// <summary>
      /// Try open database
      /// </summary>
      /// <returns>true if success... false if not</returns>
      private bool TryOpenDataBase(int retry) {
         bool result = false;

         // retry defined times  before giving up 
         for (int i = 0; i < retry; i++) {
            // With retry at zero or below the loop never runs, and the result is false.
            result = TestConnection();
            if (result) {
               break;
            }
            // The sleep also runs after the final failed attempt, so 5 retries can take about 10
            // seconds before giving up.
            Thread.Sleep(TimeSpan.FromSeconds(2));
         }
         return result; 
      }

      /// <summary>
      /// Start the Database
      /// </summary>
      public void StartDatabase() {

         // An empty service name skips the service check and goes straight to the connection test.
         string serviceDB = DbManager.ServiceDB;

         if (!string.IsNullOrEmpty(serviceDB)) {
            // Verify that db server is started
            System.ServiceProcess.ServiceController service = ServiceProcessHelper.GetService(serviceDB);

            if (service != null) { // on teste le service existant 
               // The third argument is passed through to ServiceProcessHelper.ExecuteAction as is.
               if (ServiceProcessHelper.ExecuteAction(service, ServiceAction.START, 3)==false) // on démarre le service de la Database
                  throw new Exception("Database not started");
            }
            else {
               throw new Exception("DataBase not installed");
            }
         }

         // retry 5 times 
         if (!TryOpenDataBase(5))
            throw new Exception("Can not open connection to database");
      }


      /// <summary>
      /// Release Connection
      /// </summary>
      public void ReleaseConnection(IDbConnection connection) {    
         if (connection == null)
            return;

         // This locks on the same object StartActivity locks on, so returning a connection cannot
         // overlap a BeginTransaction on it.
         lock (connection)
                CloseConnection(connection);
      }


      /// <summary>
      /// Complete an activity
      /// </summary>
      public void CompleteActivity(IDbTransaction t) {

         if (t == null)
            return;

         AssertState();

         IDbConnection connection;
         // The connection is captured before Commit, because a committed SqlTransaction no longer
         // exposes its connection.
         Assert.IsValid(connection = t.Connection);

         bool release = true;
         try {
            t.Commit();
         } catch (Exception e) {
            // A failed commit is passed on to the caller, whose AbortActivity rolls back and
            // returns the connection; a transaction the failed commit has ended no longer exposes
            // its connection, so that one is returned here.
            Trace.WriteLine(String.Format(" \n\n\t > Complete activity Error: {0} \n", e));
            release = t.Connection == null;
            throw;
         } finally {
            if (release)
               CloseConnection(connection);
         }
      }


      /// <summary>
      /// Abort an activity
      /// </summary>
      public void AbortActivity(IDbTransaction t) {

        // A transaction already ended (by a failed commit, whose CompleteActivity returned the
        // connection, or by the server) no longer exposes its connection: nothing to roll back.
        if (t==null || t.Connection == null)
           return;

        AssertState();

        IDbConnection connection;
         // As in CompleteActivity, the connection is read before Rollback, which detaches it from
         // the transaction.
         Assert.IsValid(connection = t.Connection);

        try {
           t.Rollback();
        } catch (Exception e) {
         Trace.WriteLine(String.Format(" \n\n\t > Abort activity Error: {0} \n", e));
        } finally{   
         // The connection goes back to the pool even when the rollback fails.
         CloseConnection(connection);
        }
      }


      /// <summary>
      /// Valid connection
      /// </summary>
      public bool IsValid(IDbConnection cnct) {
         if (cnct == null)
            return false;

         // Only the Open state counts; Connecting, Executing and Fetching all return false.
         return cnct.State == ConnectionState.Open;
      }


      /// <summary>
      /// Valid transaction
      /// </summary>
      public bool IsValid(IDbTransaction t) {
         if (t == null)
            return false;

         return IsValid(t.Connection);
      }

      /// <summary>
      /// Create a command
      /// </summary>
      public IDbCommand CreateCommand(object t, string ope, params IDbDataParameter[] pl) {

         IDbCommand cmd;
         // t can be either a connection or a transaction; a transaction-bound command must carry
         // both its connection and its transaction.
         if (t is SqlConnection) {
            Assert.Create(cmd = new SqlCommand(ope, (SqlConnection)t));
         } else if (t is SqlTransaction) {
            Assert.Create(cmd = new SqlCommand(ope, ((SqlTransaction)t).Connection, (SqlTransaction)t));
         } else
            throw new ArgumentException("connection_or_transaction_expected");

         if (pl == null)
            return cmd;

         foreach (IDbDataParameter p in pl) {
            // Check parameter
            Assert.IsValid(p);
            // Update or Add to collection
            int paramIndex = cmd.Parameters.IndexOf(p.ParameterName);
            // When two parameters share a name, the later one replaces the earlier one instead of
            // being added twice.
            if (paramIndex == -1)
               cmd.Parameters.Add(p);
            else
               cmd.Parameters[paramIndex] = p;
         }

         return cmd;
      }

      /// <summary>
      /// Execute a "no request Result" query
      /// </summary>
      /// <returns>The number of successfull created records</returns>
      public int ExecuteNonQuerySimple(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl) {

         IDbConnection cnct = null;
         IDbCommand cde = null;

         Assert.String(ope, "ope");
         // A null pl is rejected here, whereas the first ExecuteReader overload does not check it.
         Assert.Argument(pl, "pl");

         try {
            if (t != null) {
               cde = CreateCommand(t, ope, pl);
               return cde.ExecuteNonQuery();
            }

            cnct = GetConnection();
            cde = CreateCommand(cnct, ope, pl);
            return cde.ExecuteNonQuery();
         }
         catch (Exception exc) {
            // Cancel retry because it's a dead lock !
            if (t != null && exc is SqlException && ((SqlException)exc).Number == 1205 /*dead lock*/
            || exc is ManagerClosedException) { // cancel retry
               nbRetry = 0;
            }
            // Clearing detaches the caller's parameter objects from the failed command so the
            // retry can add them to a new one.
            if (cde != null && cde.Parameters != null)
               cde.Parameters.Clear();
            if (cnct != null) {
               ReleaseConnection(cnct);
               // Cleared so that the finally block does not return the same connection a
               // second time.
               cnct = null;
            }
            if (nbRetry > 0) {
               // The full stack trace is logged only when nbRetry is 3, so callers that start at
               // any other value never get it.
               if (nbRetry == 3)
                  Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute nqs [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}\r\nStackTrace:\r\n{4}",
                     nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc, new StackTrace(true)));
               else
                  Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute nqs [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}",
                     nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc));

               Thread.Sleep(250);
               // The retry is recursive and nbRetry drops by one each time. Starting from 3 gives
               // up to 4 attempts in total, then the method throws "DB error".
               return ExecuteNonQuerySimple(t, --nbRetry, ope, pl);
            }

            throw new Exception("DB error", exc);
         }
         finally {
            // The catch block releases the connection and clears it, so this returns it only after
            // the command succeeded.
            if (cnct != null)
               ReleaseConnection(cnct);
         }
      }


      /// <summary>
      /// Execute a "Mono value Result" query
      /// </summary>
      public object ExecuteScalar(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl) {

         IDbConnection cnct = null;
         IDbCommand cde = null;

         Assert.String(ope, "ope");
         Assert.Argument(pl, "pl");

         try {
            if (t != null) {
               cde = CreateCommand(t, ope, pl);
               return cde.ExecuteScalar();
            } else {
               cnct = GetConnection();
               cde = CreateCommand(cnct, ope, pl);
               return cde.ExecuteScalar();
            }
         }
         catch (Exception exc) {
            // Cancel retry because it's a dead lock !
            if (t != null && exc is SqlException && ((SqlException)exc).Number == 1205 /*dead lock*/
            || exc is ManagerClosedException) { // cancel retry
               nbRetry = 0;
            }
            if (cde != null && cde.Parameters != null)
               cde.Parameters.Clear();
            if (cnct != null) {
               ReleaseConnection(cnct);
               cnct = null;
            }
            if (nbRetry > 0) {
               if (nbRetry == 3)
                  Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute scalar [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}\r\nStackTrace:\r\n{4}",
                     nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc, new StackTrace(true)));
               else
                  Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute scalar [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}",
                     nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc));

               Thread.Sleep(250);
               return ExecuteScalar(t, --nbRetry, ope, pl);
            }

            throw new Exception("DB error", exc);
         }
         finally {
            if (cnct != null)
               ReleaseConnection(cnct);
         }
      }

      /// <summary>
      /// Execute a Result query
      /// </summary>
      public DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl) {

         IDbConnection cnct = null;
         IDbCommand cde = null;

         Assert.String(ope, "ope");

         try {
            if (t != null) {
               cde = CreateCommand(t, ope, pl);
               // No connection is passed here, so the reader does not own the transaction's
               // connection.
               return new DbDataReader(this, cde.ExecuteReader());
            } else {
               cnct = GetConnection();
               cde = CreateCommand(cnct, ope, pl);
               IDataReader r = cde.ExecuteReader();
               // Here the reader takes over the pooled connection. It is not released on success,
               // so the DbDataReader has to hand it back.
               return new DbDataReader(this, cnct, r);
            }
         }
         catch (Exception exc) {
            // Cancel retry because it's a dead lock !
            if (t != null && exc is SqlException && ((SqlException)exc).Number == 1205 /*dead lock*/
            || exc is ManagerClosedException) { // cancel retry
               nbRetry = 0;
            }
            if (cde != null && cde.Parameters != null)
               cde.Parameters.Clear();
            if (cnct != null)
               ReleaseConnection(cnct);
            if (nbRetry > 0) {
               if (nbRetry == 3)
                  Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute reader [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}\r\nStackTrace:\r\n{4}",
                     nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc, new StackTrace(true)));
               else
                  Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute reader [retry={0}] : \r\nRequest: {1}\r\nTransaction: {2}\r\n{3}",
                     nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc));

               Thread.Sleep(250);
               return ExecuteReader(t, --nbRetry, ope, pl);
            }

            throw new Exception("DB error", exc);
         }
      }

      /// <summary>
      /// Execute a Result query
      /// </summary>
      public DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, CommandBehavior cb, params IDbDataParameter[] pl) {

         IDbConnection cnct = null;
         IDbCommand cde = null;

         Assert.String(ope, "ope");
         Assert.Argument(pl, "pl");

         try {
            if (t != null) {
               cde = CreateCommand(t, ope, pl);
               IDataReader r = cde.ExecuteReader(cb);
               return new DbDataReader(this, r);
            } else {
               cnct = GetConnection();
               cde = CreateCommand(cnct, ope, pl);
               IDataReader r = cde.ExecuteReader(cb);
               return new DbDataReader(this, cnct, r);
            }
         }
         catch (Exception exc) {
            // Cancel retry because it's a dead lock !
            if (t != null && exc is SqlException && ((SqlException)exc).Number == 1205 /*dead lock*/
            || exc is ManagerClosedException) { // cancel retry
               nbRetry = 0;
            }
            if (cde != null && cde.Parameters != null)
               cde.Parameters.Clear();
            if (cnct != null)
               ReleaseConnection(cnct);

            if (nbRetry > 0) {
               // Unlike the other overloads, this one does not wait between retries, so they
               // follow each other immediately.
               Trace.WriteLineIf(Data.DebugMode, string.Format("DB Error in execute reader [retry={0}] : \nRequest: {1}\nTransaction: {2}\n{3}",
                  nbRetry, (cde == null) ? "null" : cde.CommandText, (cde == null || cde.Transaction == null) ? "null" : cde.Transaction.ToString(), exc));

               return ExecuteReader(t, --nbRetry, ope, cb, pl);
            }

            throw new Exception("DB error", exc);
         }
      }


      /// <summary>
      /// Get the parameter based on Type
      /// </summary>
      /// <param name="name">the parameter name</param>
      /// <param name="value">the parameter value</param>
      /// <returns>the parameter</returns>
      public IDbDataParameter GetDbParameter(string name, object value) {

         // A null value becomes DBNull so that SQL receives NULL rather than a parameter with no
         // value.
         if (value == null) {
            return new SqlParameter(name, DBNull.Value);
         }

         if (value is DateTime) {
            //DateTime (bypass date bug in sqlExpress)
            SqlParameter csqldbpDateTime = new SqlParameter(name, SqlDbType.DateTime);
            // Dates earlier than TimeManager.MinInvalid are raised to MinInvalid, so no earlier
            // date reaches the SQL datetime column.
            csqldbpDateTime.Value = (TimeManager.MinInvalid.CompareTo(value)) > 0 ? TimeManager.MinInvalid : value;
            csqldbpDateTime.Direction = ParameterDirection.Input;
            return csqldbpDateTime;
         }

         if ((value is Guid)) {
            //Guid
            SqlParameter csqldbpGuid = new SqlParameter(name, DbType.Guid);
            csqldbpGuid.Value = value;
            csqldbpGuid.Direction = ParameterDirection.Input;
            return csqldbpGuid;
         }

         if ((value is byte[])) {
            //Byte Array
            SqlParameter csqldbpByte = new SqlParameter(name, DbType.Binary);
            csqldbpByte.Value = value;
            csqldbpByte.Direction = ParameterDirection.Input;
            return csqldbpByte;
         }

         // other value
         return new SqlParameter(name, value);

      }


      /// <summary>
      /// Initialize the object
      /// </summary>
      /// <param name="ps">the number of connection in the pool</param>
      /// <param name="cp">the connection string to use, the default one if empty</param>
      public void InitDBLayer(int ps, string cp) {

         // ps is only checked to be positive; it is not passed on to the pool.
         Assert.True(ps > 0);

         // the local connection string
         string cnStringLocal;
         // Check the given connection string
         if (string.IsNullOrEmpty(cp))
            cnStringLocal = DbManager.ConnectionString;
         else
            cnStringLocal = cp;
         SqlConnectionPool.ConnectionString = cnStringLocal;

         // Si la base de donnée n'est pas démarré, l'exec ne fonction pas
         StartDatabase();

         // V0.9.0.0 : here, we use the database default level view for all transaction
         //   there for, maybe it's useless to keep this Warning 
         Trace.WriteLine(" > Sql Express Db Manager > use specific isolation level !!");

         // ----------
         m_pool = SqlConnectionPool.Instance;
         m_pool.Init();
      }


      /// <summary>
      /// Free resources
      /// </summary>
      public void FreeResources() {

         if (m_pool != null) {
            m_pool.Dispose();
         }
         // Setting the pool to null makes later calls fail in AssertState. This is not thread safe
         // if other threads are still using the pool.
         m_pool = null;
      }


      /// <summary>
      /// Gets or sets the size of the pool.
      /// </summary>
      /// <value>The size of the pool.</value>
      public int PoolSize {
         get { return m_pool_size; }
         set { m_pool_size = value; }
      }
   }
}
