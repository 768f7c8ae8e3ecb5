/*
 * Names the kinds of source an item's icon comes from.
 */
namespace ZalreTix.Client.UIAdapters
{
    public enum SEIconType
    {
        EmbededBitmap,
        EmbededIcon,
        IconFile,
        SystemIcon,
        Extension
    }

}
