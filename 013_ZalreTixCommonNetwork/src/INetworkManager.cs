namespace ZalreTix.Common.Network
{
    /// <summary>
    /// The state of one network's manager as the server reports it to its clients.
    /// </summary>
    public interface INetworkManager
    {
    }
}
