namespace ZalreTix.Remote.Dto
{
    /// <summary>
    /// Kind of database connection.
    /// </summary>
    public enum XConnectionType
    {
        /// <summary>
        /// Values are explicit, so either one keeps its number when the enum is reordered.
        /// </summary>
        SqlServer = 0,
        SqlServerCe = 1
    }
}
