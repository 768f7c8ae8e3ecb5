/*
 * Two plain holders, TableInfo and ColumnInfo, pair a name with an optional property dictionary;
 * the schema classes fill them from INFORMATION_SCHEMA rows.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Db.Access;

namespace Com.EltaNex.Common.Db.Access
{
    
    internal class TableInfo : ITableInfo
    {
        private string name;
        private Dictionary<string, Object> properties;

        public TableInfo(String name, Dictionary<string, Object> properties)
        {
            this.name = name;
            // The dictionary reference is stored as given, so later changes by the caller show
            // through Properties; it may be null.
            this.properties = properties;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Dictionary<string, Object> Properties
        {
            get { return properties; }
            set { properties = value; }
        }
    }

    internal class ColumnInfo : IColumnInfo
    {
        private string name;
        private Dictionary<string, Object> properties;

        /// <summary>
        /// properties is null for SQL Server columns and holds COLUMN_NAME, IS_NULLABLE and
        /// DATA_TYPE for SQL Server Compact columns.
        /// </summary>
        public ColumnInfo(String name, Dictionary<string, Object> properties)
        {
            this.name = name;
            this.properties = properties;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Dictionary<string, Object> Properties
        {
            get { return properties; }
            set { properties = value; }
        }
    }
}
