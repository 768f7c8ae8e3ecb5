/*
 * Lists tables and columns of a SQL Server Compact database through its INFORMATION_SCHEMA views,
 * using the connection opened by the DbSchema constructor. Table entries carry only a name, while
 * each column entry also gets a small property dictionary with its nullability and data type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using Com.EltaNex.Common.Db.Access;

namespace Com.EltaNex.Common.Db.Access
{
    
    internal class SQLServerCeSchema : DbSchema
    {
        private const string Q_TABLE_LIST = "select * from INFORMATION_SCHEMA.TABLES";
        
        /// <summary>
        /// Both sides are upper-cased so the table name matches regardless of case, e.g. "orders"
        /// finds rows stored as "ORDERS".
        /// </summary>
        private const string Q_COLUMN_LIST = "select * from INFORMATION_SCHEMA.COLUMNS where upper(table_name) = upper(@table_name)";

        public SQLServerCeSchema(IDbConnection connection)
            : base(connection)
        { 
            
        }

        public override IList<ITableInfo> GetTables()
        {
            List<ITableInfo> list = new List<ITableInfo>();
            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = Q_TABLE_LIST;
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Tables get null properties, so callers must not assume Properties is
                        // set.
                        list.Add(new TableInfo(reader["TABLE_NAME"] as string, null));
                    }
                }
            }
            return list;
        }

        public override IList<IColumnInfo> GetColumns(string table)
        {
            List<IColumnInfo> list = new List<IColumnInfo>();
            using (IDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = Q_COLUMN_LIST;
                
                IDbDataParameter p1 = command.CreateParameter();
                p1.ParameterName = "@table_name";
                p1.Value = table;
                command.Parameters.Add(p1);

                // An unknown table yields no rows and thus an empty list.
                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<String, Object> prop = new Dictionary<string, Object>();
                        // Each value is read with as string, so a non-string cell such as DBNull
                        // becomes a null entry rather than throwing.
                        prop.Add("COLUMN_NAME", reader["COLUMN_NAME"] as string);
                        prop.Add("IS_NULLABLE", reader["IS_NULLABLE"] as string);
                        prop.Add("DATA_TYPE", reader["DATA_TYPE"] as string);
                        ColumnInfo info = new ColumnInfo(reader["COLUMN_NAME"] as string, prop);
                        list.Add(info);
                    }
                }
            }
            return list;
        }
    }
}
