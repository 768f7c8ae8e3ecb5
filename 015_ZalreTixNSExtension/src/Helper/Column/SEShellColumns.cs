namespace ZalreTix.NSExtension.Helper.Column
{
    /// <summary>
    /// Members carry explicit values; renumbering changes every integer cast from them.
    /// </summary>
    public enum SEShellColumns
    {
        Name = 10,
        // index of the name column in every column set
        ColumnName = 0,
        Author = 30,
        CreationDate = 31,
        Description = 32,
        GroupType = 33,
        UpdateDate = 34,
        ItemType = 35,
        ItemSize = 36,
        Comment = 37,
        Version = 38,
        Guid = 39,
		Progress = 40
    }
}
