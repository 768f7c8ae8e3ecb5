namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Behaviour flags for a UI item; values are sequential, not bit flags, so they cannot be
    /// combined with bitwise or.
    /// </summary>
    public enum UIItemAttribute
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
        ValidRightPaneElement,
        ValidLeftPaneElement,
        ExpandOnPopulate,
        PopulateChildren,
        ShrinkOnUpdate,
        SelectWithAll
    }
}
