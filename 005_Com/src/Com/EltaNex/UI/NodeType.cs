namespace Com.EltaNex.UI
{
    /// <summary>
    /// Node kinds; Filler and Unknown are negative, Root is zero and the rest count up from one in
    /// declaration order.
    /// </summary>
    public enum NodeType
    {
        Filler = -2,
        Unknown = -1,
        Root = 0,
        Groups,
        Group,
        FileGroup,
        Deleted,
        Profile,
        User,
        Users,
        Directory,
        Bin,
        File,
        Files,
        Messages,
        Message,
        Release,
        CheckedOutFiles,
        Error,
        ConferencesHistory,
        NoAccess,
        Monitoring,
        Back,
        UsersInGroup,
        FolderGroup,
        MessagesReceived,
        MessagesSent,
        About,
        Download,
        UserInGroup,
        NotSyncDocumentNode,
        TrashDirectory,
        TrashFile,
        SearchResult
    }
}
