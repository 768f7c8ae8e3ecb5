/*
 * Enumerates the two watermark orientations: horizontal and diagonal.
 */
namespace Com.EltaNex.Common.UI
{
    public enum WaterMarkType
    {
        Horizontal,
        Diagonal
    }
}
