namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// A condition evaluated later, e.g. whether a replayed operation can run now.
    /// </summary>
    public delegate bool Test();
}
