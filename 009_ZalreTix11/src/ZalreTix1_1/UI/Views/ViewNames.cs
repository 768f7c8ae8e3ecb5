namespace ZalreTix1_1.UI.Views
{
    /// <summary>
    /// The names of the views a node offers besides its default one (the empty name).
    /// </summary>
    public static class ViewNames
    {
        public const string ABOUT_VIEW = "ABOUT_VIEW";
        public const string CONFERENCE_VIEW = "CONFERENCE_VIEW";
        public const string DELEGATION_VIEW = "DELEGATION_VIEW";
        public const string DIRECTORY_UPDATE_VIEW = "DIRECTORY_UPDATE_VIEW";
        public const string DIRECTOTY_CREATE_VIEW = "DIRECTOTY_CREATE_VIEW";
        public const string FILE_CHECKED_OUT = "FILE_CHECKED_OUT";
        public const string FILE_HISTORY_VIEW = "FILE_HISTORY_VIEW";
        public const string FILE_UPDATE_VIEW = "FILE_UPDATE_VIEW";
        public const string FIND_FILE_VIEW = "FIND_FILE_VIEW";
        public const string FIND_VIEW = "FIND_VIEW";
        public const string GROUP_VIEW = "GROUP_VIEW";
    }
}
