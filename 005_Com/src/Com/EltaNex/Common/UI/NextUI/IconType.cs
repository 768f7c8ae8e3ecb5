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
        Extension = 4,
        // the names callers use: an image of ImageHelper, an icon file, the icon of a file extension
        Bitmap = EmbededBitmap,
        Image = EmbededBitmap,
        Name = EmbededBitmap,
        ImageResId = EmbededBitmap,
        OverlayImageResId = EmbededBitmap,
        ResourceImage = EmbededBitmap,
        UIICON_RESOURCE = EmbededBitmap,
        File = IconFile,
        UIICON_SETTING_FILE = IconFile,
        IMAGEKEY = IconFile,
        ASSOCIATED = Extension,
        UIICON_FILE_EXTENSION = Extension
    }
}
