/*
 * Property numbers that SEShellColumnBuilder casts into each column's PropertyIdentifier; Name is
 * 10, and the rest run from 30 to 40.
 */
namespace ZalreTixWinExplorer.Helper.Column
{
    public enum SEShellColumns
    {
        Name = 10,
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
