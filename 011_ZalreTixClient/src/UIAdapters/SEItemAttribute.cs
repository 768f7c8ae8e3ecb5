namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// Behaviour flags for an item. Values are sequential, not powers of two, so they cannot be
    /// combined bitwise.
    /// </summary>
    public enum SEItemAttribute
    {
        None,
        Browsable,
        AutoCollapse,
        CanRename,
        CanDelete,
        CanMove,
        Sortable,
        CanCopy,
        OpenViewOnDoubleClick,
        CustomViewOnDoubleClick,
        DropTarget,
        ExpandOnPopulate,
        PopulateChildren,
        ShrinkOnUpdate,
        SelectWithAll,
        ExpandChildren,
        CancelView,
        ItemLocked,
        IsGroupItem,
        SyncTreeViewOnDoubleClick,
        // 009's window: a node that loads no view when clicked, a node that does not collapse
        NoClick, NoCollapsed,
        // the names the Explorer extension (015) asks by; no client object is a virtual item
        AllowVirtualItem,
        AllowWrite = DropTarget, AllowRead = CanCopy, AllowDelete = CanDelete, AllowRename = CanRename,
    }

}
