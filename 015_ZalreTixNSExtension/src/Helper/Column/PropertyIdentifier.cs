namespace ZalreTix.NSExtension.Helper.Column
{
    /// <summary>
    /// The shell property keys the nodes name their column values by, with the column ids the
    /// column builder gives them (SEShellColumns).
    /// </summary>
    public enum PropertyIdentifier : short
    {
        PKEY_ItemNameDisplay = (short)SEShellColumns.Name,
        PKEY_Author = (short)SEShellColumns.Author,
        PKEY_DateCreated = (short)SEShellColumns.CreationDate,
        PKEY_Subject = (short)SEShellColumns.Description,
        PKEY_Kind = (short)SEShellColumns.GroupType,
        PKEY_DateModified = (short)SEShellColumns.UpdateDate,
        PKEY_Size = (short)SEShellColumns.ItemSize,
        PKEY_Comment = (short)SEShellColumns.Comment,
        PKEY_Reference = (short)SEShellColumns.Guid
    }
}
