namespace ZalreTixWinExplorer
{
    /// <summary>
    /// Kind written first when a node is serialized; DeserializeChild reads it back as an ItemType.
    /// </summary>
    public enum ViewType
    {
        GROUP = ItemType.Group,
        RELEASE = ItemType.Release,
        CHECK_OUT_FOLDER = ItemType.CheckOutFolder
    }
}
