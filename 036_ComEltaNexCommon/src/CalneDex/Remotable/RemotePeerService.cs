using System;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces.Remotable;

namespace Com.EltaNex.Common.CalneDex.Remotable
{
    /// <summary>
    /// Remoted facade over the peer service. Unlike the other services, its constructor is public,
    /// so instances beyond the shared one can be created.
    /// </summary>
    public class RemotePeerService : RemoteService, IRemotePeerService
    {

        private static readonly IRemotePeerService remote_peer_service = new RemotePeerService();

        private readonly IPeerService m_ps;
        private readonly IVirtualSpaceService m_vss;

        public static IRemotePeerService Get()
        {
            return remote_peer_service;
        }

        public RemotePeerService()
        {             
            m_vss = VirtualSpaceServiceSingleton.Get();
            m_ps = PeerServiceSingleton.Get();
        }

        /// <summary>
        /// Renvoie le nombre de pair connus non compris soi-même
        /// </summary>
        /// <returns></returns>
        public int GetKnowPeersCount()
        {
            // Subtracts one for the local peer. The result is clamped at zero so an empty list
            // never gives a negative count.
            int retour = m_ps.GetKnownPeers().Count - 1;
            return retour < 0 ? 0 : retour;
        }

        public string SEPath
        {
            get
            {
                return Data.SEPath;
            }
        }

        public void AskForSynchronization()
        {
            m_vss.AskForSynchronization();
        }

        public Guid Local
        {
            get
            {
                return Data.PeerId;
            }
        }

        public IRemotePeer GetPeerById(Guid pid)
        {
            return RemoteConverter.ToRemotePeer(m_ps.LoadPeerById(pid));
        }

        /// <summary>
        /// Cette fonction est implémentée en tant que méthode serveur, afin d'éviter de sérialiser l'image de l'IRemotePeer, et d'éviter
        /// du coup d'avoir à déserialiser une image de l'IRemotePeer (le transport de cette image est facilitée par l'utilisation d'un DLL commune aux clients et de serveurs).
        /// </summary>
        public void UpdateUserInfo(Guid pid, string name, string description, byte[] img)
        {
            // An unknown peer is ignored. The changes are persisted only through CommitChanges.
            IPeer p = m_ps.LoadPeerById(pid);
            if (p != null)
            {
                p.Name = name;
                p.Description = description;
                p.Picture = img; 
                p.CommitChanges();
            }
        }

        /// <summary>
        /// Cette fonction est implémentée en tant que méthode serveur, afin d'éviter de sérialiser l'image de l'IRemotePeer, et d'éviter
        /// du coup d'avoir à déserialiser une image de l'IRemotePeer (le transport de cette image est facilitée par l'utilisation d'un DLL commune aux clients et de serveurs).
        /// </summary>
        public byte[] GetPeerPicture(Guid pid)
        {
            byte[] img = null;
            if (pid != System.Guid.Empty)
            {
                IPeer peer = m_ps.LoadPeerById(pid);
                if (peer != null && peer.Picture != null)
                {
                    // Returns a copy of the picture bytes so callers never hold the peer's own
                    // array. It returns null for an empty Guid, an unknown peer or a peer with no
                    // picture.
                    img = new byte[peer.Picture.Length];
                    for (int i = 0; i < peer.Picture.Length; i++)
                        img[i] = peer.Picture[i];
                }
            }
            return img;
        }
    }
}
