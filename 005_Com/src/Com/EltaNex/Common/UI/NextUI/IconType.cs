namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Where an icon is loaded from; values are explicit, so reordering keeps them.
    /// </summary>
    public enum IconType
    {
        EmbededBitmap = 0,
        EmbededIcon = 1,
        IconFile = 2,
        SystemIcon = 3,
        Extension = 4
    }
}
