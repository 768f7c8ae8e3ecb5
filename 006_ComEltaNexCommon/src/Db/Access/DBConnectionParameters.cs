namespace Com.EltaNex.Common.Db.Access
{
    /// <summary>
    /// Plain holder for connection settings; nothing here validates the pool size or the connection
    /// string.
    /// </summary>
    public class DBConnectionParameters
    {
        /// <summary>
		/// Class constructor
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="poolSize">Pool size</param>
        /// <param name="connectionString">Connection string</param>

		public DBConnectionParameters(ConnectionType connectionType, int poolSize, string connectionString)
		{
			this.connectionType = connectionType;
			// Stored as is; AccessDbManager requires a size above zero at initialization.
			this.poolSize = poolSize;
			this.connectionString = connectionString;
        }

        #region Public Properties

        private ConnectionType connectionType;
        /// <summary>
        /// Connection type e.g. ODBC, OLEDB
        /// </summary>
        public ConnectionType ConnectionType
        {
            get
            {
                return connectionType;
            }
            set
            {
                connectionType = value;
            }
        }

        private int poolSize;
        /// <summary>
        /// Pool size the wanted number of simultaneous connections
        /// </summary>
        public int PoolSize
        {
            get
            {
                return poolSize;
            }
            set
            {
                poolSize = value;
            }
        }

        private string connectionString;
        /// <summary>
        /// Connection to your database 
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;
            }
        }
        #endregion
    }
}
