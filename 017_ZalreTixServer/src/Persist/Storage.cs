namespace ZalreTix.Server.Persist
{
    /// <summary>
    /// Abstract class for accessing to the database.
    /// </summary>
    public abstract class Storage
    {
        #region public methods

        /// <summary>
        /// Create a database file with the specified password.
        /// </summary>
        /// <param name="login">username log in</param>
        /// <param name="password">password of database file.</param>
        abstract public void Create(string dataFilePath, string templatePath, string login, string password);

        /// <summary>
        /// get the active storage 
        /// </summary>
        /// <returns>the active storage</returns>
        public static Storage Get()
        {
            // Always returns a fresh SQL Server Compact storage. Callers get no shared instance,
            // so any state lives in the database file, the password file and global configuration.
            return new SQLCeStorage();
        }

        /// <summary>
        /// Initialize the active storage for using.
        /// </summary>
        /// <param name="dataFilePath">used for editing storage file in the server folder.</param>
        abstract public void InitializeBeforeUse(string dataFilePath, string password);

        #endregion  public methods


    } // end class Storage
}// end namespace ZalreTix.Server.Persist
