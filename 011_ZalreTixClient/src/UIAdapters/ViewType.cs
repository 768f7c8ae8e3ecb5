/*
 * Identifies the views the client can open, with alias names that share the values of existing
 * views.
 */
namespace ZalreTix.Client.UIAdapters
{
    public  enum ViewType
    {
        Default,
        CreateGroup,
        FindGroupOrPeer,
        Chat,
        About,
        DirectoryCreateView,
        DirectoryUpdateView,
        FileCheckOut,
        GroupMessage,
        Delegation,
        Conference,
        GroupPanel,
        SearchEngine,
        FileProperty,
        FileHistory,
        FindDocument,
        FindDocumentResult,
        // the names the Explorer extension (015) uses
        HistoryView = FileHistory, CheckInCheckOutView = FileCheckOut,
        // the names 009's window uses
        AboutView = About, ConferenceView = Conference, FindUsersView = FindGroupOrPeer, FindFileView = FindDocument,
        /// <summary>
        /// Aliases are equal values, so CheckoutView, CheckInCheckOutView and FileCheckOut are all
        /// 7 and cannot be told apart, nor used as separate switch cases.
        /// </summary>
        ZalreTixWorkGroupView = CreateGroup, CheckoutView = FileCheckOut, CreateDirView = DirectoryCreateView,
    }
}
