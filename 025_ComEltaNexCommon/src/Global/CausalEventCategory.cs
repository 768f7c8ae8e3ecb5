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
        MRemotingLayer = 0x0F0F,
        /// <summary>
        /// Multicast remoting (032) is the MRemoting layer.
        /// </summary>
        MulticastRemotingMessage = MRemotingLayer,
        /// <summary>
        /// The object-space invocations (types None, Remote, Identified) fall in category 0.
        /// </summary>
        MulticastMessage = 0,
        BUG_REPORT = 0x0B0B
    }
}
