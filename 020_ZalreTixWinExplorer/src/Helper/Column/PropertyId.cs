namespace ZalreTixWinExplorer.Helper.Column
{
    /// <summary>
    /// Column property ids as the group, release and check-out nodes read them (SEShellColumns values).
    /// </summary>
    public static class PropertyId
    {
        /// <summary>
        /// Each id is the int value of the SEShellColumns column the property is shown in, so a
        /// node answers a column request by comparing against these.
        /// </summary>
        public const int NAME = (int)SEShellColumns.Name;
        public const int GROUP_CREATOR = (int)SEShellColumns.Author;
        public const int GROUP_CREATE_DATE = (int)SEShellColumns.CreationDate;
        public const int GROUP_DESCRIPTION = (int)SEShellColumns.Description;
        public const int GROUP_TYPE = (int)SEShellColumns.GroupType;
        public const int DATE_CHANGE = (int)SEShellColumns.UpdateDate;
        /// <summary>
        /// The group's security flag has no column of its own and is shown in the Comment column.
        /// </summary>
        public const int GROUP_SECURITY_OK = (int)SEShellColumns.Comment;
        public const int RELEASE_SIZE = (int)SEShellColumns.ItemSize;
        public const int RELEASE_SEQUENCE = (int)SEShellColumns.Version;
        /// <summary>
        /// The release id is shown in the Guid column.
        /// </summary>
        public const int RELEASE_ID = (int)SEShellColumns.Guid;
        public const int RELEASE_PROGRESS = (int)SEShellColumns.Progress;
    }
}
