namespace ZalreTixWinExplorer.Helper
{
    /// <summary>
    /// Column property ids as the document and recycle bin nodes read them (SEShellColumns values).
    /// </summary>
    public static class ColumnIndexMapping
    {
        public const int Name = (int)Column.SEShellColumns.Name;
        public const int Updator = (int)Column.SEShellColumns.Author;
        public const int CreationDate = (int)Column.SEShellColumns.CreationDate;
        public const int ModificationDate = (int)Column.SEShellColumns.UpdateDate;
        public const int Deletion = (int)Column.SEShellColumns.ItemType;
        public const int Size = (int)Column.SEShellColumns.ItemSize;
        public const int Version = (int)Column.SEShellColumns.Version;
        public const int Id = (int)Column.SEShellColumns.Guid;
        public const int State = (int)Column.SEShellColumns.Progress;
    }
}
