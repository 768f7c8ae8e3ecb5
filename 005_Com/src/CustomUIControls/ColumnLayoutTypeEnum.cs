/*
 * Enumerates column layouts, with None set to -1, below the zero Default.
 */
namespace CustomUIControls
{
    public enum ColumnLayoutTypeEnum
    {
        None = -1,
        Default = 0,
        File = 1,
        Message = 2,
        GroupContent = 3
    }
}
