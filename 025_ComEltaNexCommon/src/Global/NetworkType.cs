/*
 * Network kinds; All and Relayed share Relay's value 2, so UnKnown is 3 and Direct through Wan run
 * 4 to 11.
 */
#region Using

#endregion

namespace Com.EltaNex.Common.Global
{
    #region MERGED

    public enum NetworkType
    {
        LAN,

        Internet,

        Relay,

        All = Relay,

        UnKnown,

        // names the peer monitor's callers use
        Direct,
        External,
        Lan,
        Local,
        P2PNet,
        Tcp,
        UDP,
        Wan,
        Relayed = Relay
    }

    #endregion
}
