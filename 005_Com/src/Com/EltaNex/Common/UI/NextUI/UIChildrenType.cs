namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Which side panel an element belongs to.
    /// </summary>
    public enum UIChildrenType
    {
        LeftPanelItem,
        RightPanelItem,
        // the names callers use: the tree's children (left pane) or the list's (right pane)
        TreeView = RightPanelItem,
        Shortcut = LeftPanelItem,
        PERMANANT = LeftPanelItem,
        DYNAMIC_SORT_AND_FILTER = RightPanelItem,
        CHILDREN_DATA = RightPanelItem,
        SubJobs = RightPanelItem,
        Grid = RightPanelItem,
    }
}
