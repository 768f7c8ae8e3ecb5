using System;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Values are used as the high 16 bits of CausalEventType.
    /// </summary>
    [Serializable]
    public enum CausalEventCategory
    {
        File = 0x00FF,
        Tracker = 0x0FF0,
        SERemotingLayer = 0x5555,
        MRemotingLayer = 0x0F0F
    }
}
