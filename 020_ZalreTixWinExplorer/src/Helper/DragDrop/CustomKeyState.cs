namespace ZalreTixWinExplorer.Helper.DragDrop
{
    /// <summary>
    /// Key state bits of a drag (as Windows reports them in KeyState).
    /// </summary>
    public enum CustomKeyState : uint
    {
        MOD_SHIFT = 0x4,
        MOD_CONTROL = 0x8,
        MOD_ALT = 0x20
    }
}
