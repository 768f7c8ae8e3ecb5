namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// method_id of PeerManager's replicated methods in mapping.xml (mapping.dll); keep both equal.
    /// </summary>
    public enum CoreIM
    {
        DescribePeer = 1,        // DescribePeer
        SearchForPeers = 2,      // DiscoverPeersRemote
        SendDiscoverPeers = 3,   // SendDiscoveredPeersRemote
        SendSEConfMessage = 4,   // SendMessage (a conference line to a peer)
        SendMessage = 6          // SendMessage (an instant message to a peer)
    }

    public enum PeerOntologyIM
    {
        AskSynchronization = 5   // AskFullSync
    }
}
