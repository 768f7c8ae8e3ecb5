using SEInterfaces;

namespace Com.EltaNex.Common.CalneDex
{
    /// <summary>
    /// Release characteristics the explorer tests. 037's RelCharact holds no lock flag, so
    /// IS_LOCKED is the next free bit: no release carries it and none is shown locked.
    /// </summary>
    public static class FSCharacteristics
    {
        public const RelCharact IS_LOCKED = (RelCharact)0x4000;
    }
}
