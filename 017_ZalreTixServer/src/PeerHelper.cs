using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// Builds the server's peers: a new local profile, or one read back from a saved profile file.
    /// </summary>
    public static class PeerHelper
    {
        public static IPeer CreatePeer(string name, string email, string description)
        {
            IPeer peer = PeerServiceSingleton.Get().CreatePeer(name, description, false);
            peer.Email = email;
            return peer;
        }

        public static IPeer DeserializeObject(Stream stream)
        {
            return (IPeer)new BinaryFormatter().Deserialize(stream);
        }
    }
}
