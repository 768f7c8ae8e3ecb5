namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Which side panel an element belongs to.
    /// </summary>
    public enum UIChildrenType
    {
        LeftPanelItem,
        RightPanelItem,
    }
}
