using System;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.Db.Access
{
	/// <summary>
	/// Pools a fixed set of OLE DB connections behind a semaphore; each activity, connection or
	/// pooled reader holds one connection until it is released back.
	/// </summary>
	public sealed class AccessDbManager : IDbManager
	{
		/// <summary>
		/// Null means the manager is uninitialized or freed; AssertState relies on this to reject
		/// calls.
		/// </summary>
		private OleDbConnection[] m_connections_list;
		private SESemaphore m_semaphore;
		private int m_pool_size;

		/// <summary>[Internal] Controls the internal state of the component at DB level</summary>
		private void AssertState()
		{
			if (m_connections_list == null)
				throw new ManagerClosedException(LocalizedString.Get("uninitialized_object", typeof(AccessDbManager).FullName));
		}

		#region Pool Connections

		/// <summary>[Internal] Initializes the DB connections pool</summary>
		private void InitConnectionPool(int size, string cnct_string)
		{
			if (size < 1)
				throw new ArgumentNullException("size", LocalizedString.Get("invalid_argument"));

			Assert.String(cnct_string, "cnct_string");

			// Locks on the type, so pool setup is serialized across every instance, not just this
			// one.
			lock (typeof (AccessDbManager))
			{
				m_pool_size = size;

				// The pool may be built only once; InitDBLayer returns early when it already
				// exists.
				Assert.False(m_connections_list != null);
				Assert.False(m_semaphore != null);

				Assert.Create(m_connections_list = new OleDbConnection[size]);

				for (int i = 0; i < size; i++)
				{
					OleDbConnection cnct;
					Assert.Create(cnct = new OleDbConnection(cnct_string));

					m_connections_list[i] = cnct;
				}

				// The semaphore is built over the filled array, so every pooled connection must
				// exist before it is created.
				Assert.Create(m_semaphore = new SESemaphore(m_connections_list));
			}
		}

		#endregion Pool Connections


		#region Activity

		/// <summary>Creates a new Activity: allocates a connection, manages a transaction with
		/// READ_UNCOMMITTED isolation level</summary>
		/// <returns>A transaction object</returns>
		public IDbTransaction StartActivity()
		{
			return StartActivity(IsolationLevel.ReadUncommitted);
		}

		/// <summary>Creates a new Activity: allocates a connection, manages a transaction with
		/// the isolation level given in parameter</summary>
		/// <param name="il">The isolation level</param>
		/// <returns>A transaction object</returns>
		public IDbTransaction StartActivity(IsolationLevel il)
		{
			// A transaction keeps its connection taken from the pool until CompleteActivity or
			// AbortActivity releases it.
			AssertState();

			// Gets an available connection from the pool
			IDbConnection cnct = (IDbConnection) m_semaphore.Wait();
			Assert.IsValid(cnct, "cannot_allocate_connection");

			IDbTransaction t;

			// Locking on the connection serializes opening it with a concurrent release of the
			// same object.
			lock(cnct)
			{
				try
				{
					// Opens the connection
					InitConnection(cnct);

					// Creates a transaction
					t = cnct.BeginTransaction(il);
					Assert.IsValid(t);
				}
				catch
				{
					ReleaseConnection(cnct);
					throw;
				}
			}

			return t;
		}

		/// <summary>Opens a new connection (allocated from the pool semaphore). It does not
		/// manage any transaction.</summary>
		public IDbConnection GetConnection()
		{
			AssertState();
			
			// Wait (or not, if available connection) for an available connection
			IDbConnection cnct = (IDbConnection) m_semaphore.Wait();
			Assert.IsValid(cnct, "cannot_allocate_connection");

			lock(cnct)
			{
				try
				{
					// Prepare the connection
					InitConnection(cnct);
				}
				catch
				{
					ReleaseConnection(cnct);
					throw;
				}
			}

			// Return the result
			return cnct;
		}

		/// <summary>Opens the given connection to use it in a commande</summary>
		private void InitConnection(IDbConnection conn)
		{
			// Only opens a closed connection; one already open is reused as is.
			if (conn == null)
				throw new ArgumentException("connection_invalid");

			AssertState();

			// Opens
			if (conn.State == ConnectionState.Closed)
			{
				conn.Open();
				Assert.True(conn.State == ConnectionState.Open);
			}
		}


		/// <summary>Close the given connection</summary>
		private void CloseConnection(IDbConnection connection)
		{
			AssertState();

			if(connection.State == ConnectionState.Open)
				connection.Close();
		}

		/// <summary>Tests the connection (always succeeds)</summary>
		public bool TestConnection()
		{
			return true;
		}

		/// <summary>Starts the database (nothing to do)</summary>
		public void StartDatabase()
		{}

		/// <summary>Closes the given connection and release the DB (the next client should be able to
		/// use it for a future activity)</summary>
		/// <param name="connection">The connection to release</param>
		public void ReleaseConnection(IDbConnection connection)
		{
			// A null connection is ignored, so callers may release unconditionally in cleanup
			// paths.
			if (connection == null)
				return;

			lock(connection)
			{
				CloseConnection(connection);

				// Closing comes before release so the next client always receives a closed
				// connection that InitConnection reopens.
				Assert.True(m_semaphore.Release(connection), "cannot_release_connection");
			}
		}

		/// <summary>Commit and release the connection when calling Close() on the given transaction</summary>
		public void CompleteActivity(IDbTransaction t)
		{
			// A null transaction is ignored and nothing is released.
			if (t == null) return;

			AssertState();

			IDbConnection cnct;
			// The connection is read before Commit because the transaction may no longer expose it
			// afterwards.
			Assert.IsValid(cnct = t.Connection);

			lock(cnct)
			{
				// A failed commit is logged and passed on to the caller, whose AbortActivity rolls
				// back and releases the connection; a transaction the failed commit has ended no
				// longer exposes its connection, so that one is released here.
				bool release = true;
				try
				{
					t.Commit();
				}
				catch (Exception ex)
				{
					Console.Out.WriteLine(" \n\n\t > Complete activity Error: {0} \n", ex);
					release = t.Connection == null;
					throw;
				}
				finally
				{
					if (release)
					{
						CloseConnection(cnct);

						Assert.True(m_semaphore.Release(cnct), "connection_not_found");
					}
				}
			}
		}

		/// <summary>Rollback and release the connection when calling Close() on the given transaction</summary>
		/// <param name="t">The transaction</param>
		public void AbortActivity(IDbTransaction t)
		{
			// AbortActivity skips AssertState, so it can be called from cleanup code in more
			// states than CompleteActivity.
			if (t == null || t.Connection == null) return;

			IDbConnection cnct = t.Connection;

			lock(cnct)
			{
				try
				{
					// A failed rollback is only logged; the connection is still closed and
					// returned to the pool.
					t.Rollback();
				}
				catch (Exception ex)
				{
					Console.Out.WriteLine(" \n\n\t > Abort activity Error: {0} \n", ex);
				}
				finally
				{
					if (cnct != null)
					{
						CloseConnection(cnct);

						Assert.True(m_semaphore.Release(cnct), "connection_not_found");
					}
					else
						Console.Out.WriteLine(" \n\n\t > Abort activity: Connection not found \n");
				}
			}
		}

		#endregion Activity


		#region DBMS Preparation and Manipulation

		/// <summary>Controls that the given connection is valid</summary>
		public bool IsValid(IDbConnection cnct)
		{
			if (cnct == null)
				return false;

			return cnct.State == ConnectionState.Open;
		}

		/// <summary>Controls that the given transaction is valid</summary>
		public bool IsValid(IDbTransaction t)
		{
			if (t == null)
				return false;

			return IsValid(t.Connection);
		}

		/// <summary>Builds a commmand given as parameter</summary>
		/// <param name="t">A transaction or a connection</param>
		/// <param name="ope">The command</param>
		/// <returns>The command</returns>
		public IDbCommand CreateCommand(object t, string ope, params IDbDataParameter[] pl)
		{
			IDbCommand cmd;

			// The target decides the binding: a connection gives a command without a transaction,
			// a transaction binds the command to its own connection.
			if (t is OleDbConnection)
			{
				OleDbCommand c;
				Assert.Create(c = new OleDbCommand(
					ope,
					(OleDbConnection) t
					));

				cmd = c;
			}
			else if (t is OleDbTransaction)
			{
				OleDbCommand c;
				Assert.Create(c = new OleDbCommand(
					ope,
					((OleDbTransaction) t).Connection,
					(OleDbTransaction) t
					));

				cmd = c;
			}
			else
				throw new ArgumentException("connection_or_transaction_expected");

			// A null parameter list yields a command with no parameters.
			if (pl == null)
			{
				return cmd;
			}

			foreach (IDbDataParameter par in pl)
			{
				Assert.IsValid(par);

				// A later parameter with the same name replaces the earlier one rather than adding
				// a duplicate.
				int k = cmd.Parameters.IndexOf(par.ParameterName);
				if (k != -1)
					cmd.Parameters[k] = par;
				else
					cmd.Parameters.Add(par);
			}

			return cmd;
		}

		/// <summary>Executes a non query operation (in the given transaction or on a pooled connection)</summary>
		/// <param name="ope">The command</param>
		/// <returns>The result of the process</returns>
		public int ExecuteNonQuerySimple(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
		{
			// With a transaction, the caller's connection is used and never released here; without
			// one, a pooled connection is taken and released in the finally block.
			IDbConnection	cnct = null;
			IDbCommand		cmd = null;
			Assert.String(ope, "ope");
			Assert.Argument(pl, "pl");

			try
			{
				// Transaction case
				if (t != null)
				{
					cmd = CreateCommand(t, ope, pl);
					return cmd.ExecuteNonQuery();
				}
				else
				{
					// Pooling connection case
					cnct = GetConnection();
					cmd = CreateCommand(cnct, ope, pl);
					return cmd.ExecuteNonQuery();
				}
			}
			catch (ManagerClosedException) { throw; }
			catch (Exception ex)
			{
				// Retries recurse with one fewer attempt and a 250 ms pause; nbRetry = 2 gives up
				// to 3 executions in all.
				if (nbRetry > 0)
				{
					// Clearing detaches the parameters from the failed command so the same
					// instances can be added to the new command on retry.
					if (cmd != null && cmd.Parameters != null)
						cmd.Parameters.Clear();

					// The connection is released before recursing so the retry can take one from
					// the pool.
					if (cnct != null)
					{
						ReleaseConnection(cnct);
						cnct = null;
					}

					Console.Out.WriteLine("DB Error in execute non query simple [retry={0}] : \n{1}", nbRetry, ex);
					Thread.Sleep(250);
					return ExecuteNonQuerySimple(t, nbRetry -= 1, ope, pl);
				}
				else
				{
					throw new Exception("DB error", ex);
				}
			}
			finally
			{
				if (cnct != null)
					ReleaseConnection(cnct);
			}
		}

		/// <summary>Executes a scalar operation (in the given transaction or on a pooled connection)</summary>
		/// <param name="ope">The command</param>
		/// <returns>The result of the process</returns>
		public object ExecuteScalar(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
		{
			IDbConnection	cnct = null;
			IDbCommand		cmd = null;
			Assert.String(ope, "ope");
			Assert.Argument(pl, "pl");

			try
			{
				// Transaction case
				if (t != null)
				{
					cmd = CreateCommand(t, ope, pl);
					return cmd.ExecuteScalar();
				}
				else
				{
					// Pooling connection case
					cnct = GetConnection();
					cmd = CreateCommand(cnct, ope, pl);
					return cmd.ExecuteScalar();
				}
			}
			catch (ManagerClosedException) { throw; }
			catch (Exception ex)
			{
				if (nbRetry > 0)
				{
					if (cmd != null && cmd.Parameters != null)
						cmd.Parameters.Clear();

					if (cnct != null)
					{
						ReleaseConnection(cnct);
						cnct = null;
					}

					Console.Out.WriteLine("DB Error in execute scalar [retry={0}] : \n{1}", nbRetry, ex);
					Thread.Sleep(250);
					return ExecuteScalar(t, nbRetry -= 1, ope, pl);
				}
				else
				{
					throw new Exception("DB error", ex);
				}
			}
			finally
			{
				if(cnct != null)
					ReleaseConnection(cnct);
			}
		}

		/// <summary>Executes a reader operation (in the given transaction or on a pooled connection)</summary>
		/// <param name="ope">The command</param>
		/// <returns>The reader</returns>
		public DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, params IDbDataParameter[] pl)
		{
			// No finally releases the connection: on success it passes to the returned reader,
			// which releases it on Close or Dispose.
			IDbConnection	cnct = null;
			IDbCommand		cmd = null;
			Assert.String(ope, "ope");

			try
			{
				// Transaction case
				if (t != null)
				{
					cmd = CreateCommand(t, ope, pl);
					// In the transaction case the reader holds no connection, so closing it leaves
					// the transaction's connection open.
					return new DbDataReader(this, cmd.ExecuteReader());
				}
				else
				{
					// Pooling connection case
					cnct = GetConnection();
					cmd = CreateCommand(cnct, ope, pl);
					return new DbDataReader(this, cnct, cmd.ExecuteReader());
				}
			}
			catch (ManagerClosedException) { throw; }
			catch (Exception ex)
			{
				// On failure the pooled connection must be released here, since no reader took
				// ownership of it.
				if (cmd != null && cmd.Parameters != null)
					cmd.Parameters.Clear();

				if(cnct != null)
					ReleaseConnection(cnct);

				if (nbRetry > 0)
				{
					Console.Out.WriteLine("DB Error in execute reader [retry={0}] : \n{1}", nbRetry, ex);
					Thread.Sleep(250);
					return ExecuteReader(t, nbRetry -= 1, ope, pl);
				}
				else
				{
					throw new Exception("DB error", ex);
				}
			}
		}

		/// <summary>Executes a reader operation with the given behavior (in the given transaction or on a pooled connection)</summary>
		/// <param name="ope">The command</param>
		/// <param name="cb">The behavior</param>
		/// <returns>The reader</returns>
		public DbDataReader ExecuteReader(IDbTransaction t, int nbRetry, string ope, CommandBehavior cb, params IDbDataParameter[] pl)
		{
			IDbConnection	cnct = null;
			IDbCommand		cmd = null;
			Assert.String(ope, "ope");
			Assert.Argument(pl, "pl");

			try
			{
				// Transaction case
				if (t != null)
				{
					cmd = CreateCommand(t, ope, pl);
					return new DbDataReader(this, cmd.ExecuteReader(cb));
				}
				else
				{
					// Pooling connection case
					cnct = GetConnection();
					cmd = CreateCommand(cnct, ope, pl);
					return new DbDataReader(this, cnct, cmd.ExecuteReader(cb));
				}
			}
			catch (ManagerClosedException) { throw; }
			catch (Exception ex)
			{
				if (cmd != null && cmd.Parameters != null)
					cmd.Parameters.Clear();

				if(cnct != null)
					ReleaseConnection(cnct);

				// This overload retries without the 250 ms pause used elsewhere.
				if (nbRetry > 0)
				{
					Console.Out.WriteLine("DB Error in execute reader [retry={0}] : \n{1}", nbRetry, ex);
					return ExecuteReader(t, nbRetry -= 1, ope, cb, pl);
				}
				else
				{
					throw new Exception("DB error", ex);
				}
			}
		}

		/// <summary>Builds a new parameter</summary>
		/// <param name="name">The parameter's name</param>
		/// <param name="value">The parameter's value</param>
		/// <returns>An instance</returns>
		public IDbDataParameter GetDbParameter(string name, object value)
		{
			OleDbParameter p;

			// DateTime values get an explicit DbType.DateTime; other values let OleDbParameter
			// infer the type from the value.
			if (value is DateTime)
			{
				p = new OleDbParameter(name, DbType.DateTime);
				p.Value = value;
				p.Direction = ParameterDirection.Input;
			}
			else
			{
				p = new OleDbParameter(name, value);
			}

			return p;
		}

		#endregion DBMS Preparation and Manipulation


		/// <summary>Initializes the database manager </summary>
		/// <param name="ps">Pool size</param>
		public void InitDBLayer(int ps, string cp)
		{
			// Test if the system has been already loaded
			if (m_connections_list != null)
				return;

			Assert.True(ps > 0);

			string connection_pool = cp;

			InitConnectionPool(ps, connection_pool);
		}


		#region IDisposable

		/// <summary>
		/// After this the manager rejects use through AssertState; connections still held by
		/// clients are closed underneath them.
		/// </summary>
		public void FreeResources()
		{

			if (m_connections_list != null)
			{
				foreach (OleDbConnection cnx in m_connections_list)
				{
					if(cnx != null) cnx.Close();
				}
			
				m_connections_list = null;
			}

			m_semaphore = null;
		}

		#endregion IDisposable

		public int PoolSize
		{
			get { return m_pool_size; }
			// Setting this does not resize the pool; the array and semaphore keep the size given
			// at initialization.
			set { m_pool_size = value; }
		}
	}
}
