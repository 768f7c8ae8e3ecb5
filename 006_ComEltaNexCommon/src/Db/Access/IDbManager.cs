namespace Com.EltaNex.Common.Db.Access {
   using System.Data;

   
   /// <summary>
   /// Names the two database engines a manager can target.
   /// </summary>
   public enum ConnectionType { SqlServer, SqlServerCe }

   /// <summary>
   /// Interface
   /// </summary>
   public interface IDbManager {

      /// <summary>
      /// Test connection
      /// </summary>
      /// <returns>true if the database connection is fine, otherwise false</returns>
      bool TestConnection();

      /// <summary>
      /// Start the database
      /// </summary>
      void StartDatabase();

      /// <summary>
      /// Close a connection
      /// </summary>
      void ReleaseConnection(IDbConnection connection);

      /// <summary>
      /// Create a new transcstion resource
      /// </summary>
      IDbTransaction StartActivity();

      /// <summary>
      /// Create a new transcstion resource with a specific isolation level
      /// </summary>
      IDbTransaction StartActivity(IsolationLevel il);

      /// <summary>
      /// End the activity with commit
      /// </summary>
      void CompleteActivity(IDbTransaction t);

      /// <summary>
      /// End the activity with rollback
      /// </summary>
      void AbortActivity(IDbTransaction t);

      /// <summary>
      /// Verify if the connection is valid
      /// </summary>
      /// <param name="cnct">the connection to check</param>
      /// <returns>true if valid</returns>
      bool IsValid(IDbConnection cnct);

      /// <summary>
      /// Verify if the transaction is valid
      /// </summary>
      /// <param name="t">the transaction to check</param>
      /// <returns>true if valid</returns>
      bool IsValid(IDbTransaction t);

      /// <summary>
      /// Create a command
      /// </summary>
      IDbCommand CreateCommand(object t, string ope, params IDbDataParameter[] pl);

      /// <summary>
      /// Execute a "no request Result" query
      /// </summary>
      /// <param name="nbRetry">the number of retries in the case of an error</param>
      /// <param name="t">the transaction if any, could be null</param>
      /// <param name="ope">the Transact-Sql request</param>
      /// <param name="pl">the list of parameter used in the request</param>
      int ExecuteNonQuerySimple(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl);

      /// <summary>
      /// Execute a "Mono value Result" query
      /// </summary>
      /// <param name="nbRetry">the number of retries in the case of an error</param>
      /// <param name="t">the transaction if any, could be null</param>
      /// <param name="ope">the Transact-Sql request</param>
      /// <param name="pl">the list of parameter used in the request</param>
      object ExecuteScalar(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl);

      /// <summary>
      /// Execute a Result query
      /// </summary>
      /// <param name="nbRetry">the number of retries in the case of an error</param>
      /// <param name="t">the transaction if any, could be null</param>
      /// <param name="ope">the Transact-Sql request</param>
      /// <param name="pl">the list of parameter used in the request</param>
      DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl);

      /// <summary>
      /// Execute a Result query
      /// </summary>
      /// <param name="nbRetry">the number of retries in the case of an error</param>
      /// <param name="t">the transaction if any, could be null</param>
      /// <param name="ope">the Transact-Sql request</param>
      /// <param name="pl">the list of parameter used in the request</param>
      DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, CommandBehavior cb, params IDbDataParameter[] pl);

      /// <summary>
      /// Create an array containing the parameter for Sql
      /// </summary>
      IDbDataParameter GetDbParameter(string name, object value);
      

      /// <summary>Initialize the manager</summary>
      /// <param name="ps">the number of connection in the pool</param>
      /// <param name="cp">the connection string for the specific implementation</param>
      void InitDBLayer(int ps, string cp);

      /// <summary>
      /// Free the resources of the manager
      /// </summary>
      void FreeResources();

      /// <summary>
      /// Size of the pool
      /// </summary>
      int PoolSize { get; set; }

      /// <summary>
      /// Take a connection from the pool
      /// </summary>
      IDbConnection GetConnection();
   }

   /// <summary>
   /// For Db source definition
   /// </summary>
   public interface ITableInfo {
      /// <summary>
      /// Properties hold provider-specific table attributes, keyed by name.
      /// </summary>
      string Name { get; set; }
      System.Collections.Generic.Dictionary<string, object> Properties { get; set; }
   }

   /// <summary>
   /// For Db source column definition
   /// </summary>
   public interface IColumnInfo {
      /// <summary>
      /// Properties hold provider-specific column attributes, keyed by name.
      /// </summary>
      string Name { get; set; }
      System.Collections.Generic.Dictionary<string, object> Properties { get; set; }
   }
}
