namespace Com.EltaNex.Relay
{
    /// <summary>
    /// Type field of a relay frame header (bytes 20-23).
    /// </summary>
    public enum MsgTypes
    {
        CONNECTION_READY = 1,
        DATA = 2,
        ONLINE = 3,
        KEEP_ALIVE = 4,
        DISCONNECT_ME = 5
    }
}
