/*
 * Abstract base for reading table and column lists from a database connection, with a factory that
 * picks the subclass from the connection's runtime type. Building any schema object opens the
 * connection if it is not already open, so subclasses can run their queries through Connection
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using Com.EltaNex.Common.Db.Access;

namespace Com.EltaNex.Common.Db.Access
{
    public abstract class DbSchema
    {
        private IDbConnection m_connection;

        public abstract IList<ITableInfo> GetTables();

        public abstract IList<IColumnInfo> GetColumns(string table);

        protected IDbConnection Connection
        {
            get { return m_connection; }
        }

        protected DbSchema(IDbConnection connection)
        {
            m_connection = connection;
            // Any state other than Open, such as Closed, leads to Open being called here.
            if (m_connection.State != ConnectionState.Open)
                m_connection.Open();
        }

        
        public static DbSchema GetSchema(IDbConnection connection)
        {
            DbSchema schema = null;
            // T-SQL
            if (connection is SqlConnection)
            {
                schema = new SQLServerSchema(connection);
            }
            // T-SQL
            else if (connection is SqlCeConnection)
            {
                schema = new SQLServerCeSchema(connection);
            }
            else
                throw new ArgumentException(
                    "Schema queries for this connection are not supported",
                    "connection");
            
            return schema; 
        }
    }
}
