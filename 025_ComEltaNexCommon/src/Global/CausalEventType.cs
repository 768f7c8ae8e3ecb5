using System;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Each value is category * 65536 + code, e.g. Announce is 0x0FF0 * 65536 + 1.
    /// </summary>
    [Serializable]
    public enum CausalEventType
    {
        Announce = 0x0FF0 * 65536 + 1,
        AnnounceResponse = 0x0FF0 * 65536 + 2,

        /// <summary>
        /// 2561 is 0x0A01.
        /// </summary>
        Scrape = 0x0FF0 * 65536 + 2561,
        ScrapeResponse = 0x0FF0 * 65536 + 2562,

        FileContext = 0x00FF * 65536 + 1,
        FileSend = 0x00FF * 65536 + 2,

        MRemotingOneWayCall = 0x0F0F * 65536,
        MulticastRemotingMessage = MRemotingOneWayCall,

        /// <summary>
        /// A file message of 024's transfer channel (category File).
        /// </summary>
        LMessage = 0x00FF * 65536 + 3,

        // object-space invocation flags, category MulticastMessage (0)
        None = 0,
        Remote = 1,
        Identified = 2
    }
}
