namespace Com.EltaNex.Relay.Proxys
{
    /// <summary>
    /// None is first, with value 0, so an unset ProxyType means no proxy.
    /// </summary>
    public enum ProxyType
    {
        None,
        HTTP,
        SOCKS4,
        SOCKS5
    }
}
