/*
 * Holds per-peer state for one connection on top of PeerConnectionID. That state is the
 * identity-check handshake result, the group ids the peer has announced, and the ids of messages
 * still pending synchronization with it. It also maps the peer's Guid to and from a 20-byte hash
 * with fixed marker bytes. The group list is guarded by a lock on the instance and the
 * pending-sync list by a ReaderWriterLock, so the two are updated under separate locks.
 */
using System;
using System.Collections.Generic;
using MonoTorrent.Client;
using System.Net.Sockets;
using MonoTorrent.Client.Connections;
using System.Net;
using MonoTorrent.Client.PeerMessages;
using System.Diagnostics;
using MonoTorrent.Common;
using System.Threading;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.P2P
{
    public class PeerConnection : PeerConnectionID
    {
        public bool IsRelayConnection
        {
            get
            {
                // True only when the peer's transport object is a RelayConnection.
                return base.Peer.Connection is MonoTorrent.Client.Encryption.RelayConnection;
            }
        }

        /// <summary>
        /// Challenge sent to the peer; set by InitIdentityCheck and used by ValidateIdentity to
        /// judge the reply.
        /// </summary>
        private IdentityCheckMessage icm = null;

        private bool valid = false;

        // fait pour eviter le spam
        // on note la date de la notification d'enregistrement de groupe
        // si on en recoit une autre, on ignore tant que l'on est pas sorti du delai
        private DateTime m_grps_notified = DateTime.MinValue;
        private List<Guid> m_groups;
        private List<Guid> m_pending_sync;
        private readonly ReaderWriterLock m_rwl;

        public int SyncCount
        {
            get
            {
                using (new ReaderLock(m_rwl))
                    return m_pending_sync.Count;
            }
        }

        public bool IsValid
        {
            get { return valid; }
        }
        public bool GroupsNotified
        {
            // True while nothing was recorded or the 30-second deadline set by the setter has not
            // passed; assigning false leaves the deadline unchanged.
            get { return m_grps_notified == DateTime.MinValue || m_grps_notified >= DateTime.Now; }
            set { if (value) m_grps_notified = DateTime.Now.AddSeconds(30); }
        }
        public bool IsCheckInit
        {
            get { return icm != null; }
        }
        public bool IsFirstStepCheck
        {
            get { return icm != null && icm.IsFirstStep; }
        }

        public byte[] InfoHash
        {
            get { return GetInfoHash(m_peer_id); }
        }
        /// <summary>
        /// Bytes 0 and 18 are 5, bytes 1 and 19 are 3, and bytes 2 to 17 are the Guid's bytes,
        /// giving a 20-byte value.
        /// </summary>
        public static byte[] GetInfoHash(Guid pid)
        {
            byte[] hash = new byte[20];
            Array.Copy(pid.ToByteArray(), 0, hash, 2, 16);
            hash[0] = hash[18] = (byte)5;
            hash[1] = hash[19] = (byte)3;
            return hash;
        }
        /// <summary>
        /// Reverses GetInfoHash by reading the Guid back from bytes 2 to 17.
        /// </summary>
        public static Guid GetPeerId(byte[] hash)
        {
            if (hash[0] != 5 && hash[18] != 5 && hash[1] != 3 && hash[19] != 3)
                throw new ArgumentException("invalid_hash");
            byte[] pid = new byte[16];
            Array.Copy(hash, 2, pid, 0, 16);
            return new Guid(pid);
        }
        public byte[] IP
        {
            get
            {
                if (base.Peer == null || string.IsNullOrEmpty(base.Peer.Location))
                    return null;
                else
                {
                    // Takes the text before the first colon of Location as the address; the result
                    // is null when there is no peer, no location, or the text does not parse as an
                    // address.
                    string[] s = base.Peer.Location.Split(new char[] { ':' });
                    IPAddress addr;
                    if (s.Length > 0 && IPAddress.TryParse(s[0], out addr))
                        return addr.GetAddressBytes();
                    else
                        return null;
                }
            }
        }
        public List<Guid> GroupIds
        {
            get { return m_groups; }
        }
        /// <summary>
        /// The pid is stored in m_peer_id, which InfoHash reads.
        /// </summary>
        public PeerConnection(Guid pid, Peer p, bool incoming) : base(p)
        {
            m_peer_id = pid;
            m_incoming = incoming;
            m_groups = new List<Guid>();

            m_pending_sync = new List<Guid>();
            m_rwl = new ReaderWriterLock();
        }

        public void InitIdentityCheck(IdentityCheckMessage msg)
        {
            Assert.Argument(msg, "identity");
            // Clears any earlier result so the connection counts as unverified until the reply to
            // this new challenge is validated.
            valid = false;
            icm = msg;
        }


        // on recoit la reponse
        public bool ValidateIdentity(IdentityCheckMessage resp)
        {
            Assert.Argument(resp, "identity");
            
            // Without a prior InitIdentityCheck there is nothing to compare against, so any reply
            // is rejected.
            if (icm != null)
            {
                valid = icm.Validate(resp);
                if(!valid)
                    Trace.WriteLine(" !> Invalid identity");
            }
            else
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Groups already present are skipped, so repeated announcements leave one entry per group;
        /// a null list is ignored.
        /// </summary>
        public void AddGroupsContext(Guid[] list)
        {
            if (list == null)
                return;

            lock (this)
            {
                if (m_groups == null)
                    m_groups = new List<Guid>(list);
                else
                {
                    foreach (Guid g in list)
                        if (!m_groups.Contains(g))
                            m_groups.Add(g);
                }
            }
        }

        public void RemoveGroupsContext(Guid[] list)
        {
            if (list == null)
                return;

            lock (this)
            {
                if (m_groups != null)
                {
                    foreach (Guid g in list)
                        m_groups.Remove(g);
                }
            }
        }

        /// <summary>
        /// Adds only ids not already pending; a null list is ignored.
        /// </summary>
        public void SetSyncMessages(Guid[] list)
        {
            if (list == null)
                return;

            using (new WriterLock(m_rwl))
            {
                foreach (Guid g in list)
                    if (!m_pending_sync.Contains(g))
                        m_pending_sync.Add(g);
            }
        }
        /// <summary>
        /// Ids that are not pending are simply not found by List.Remove and leave the list
        /// unchanged.
        /// </summary>
        public void RemoveSyncMessages(Guid[] list)
        {
            using (new WriterLock(m_rwl))
            {
                foreach (Guid g in list)
                    m_pending_sync.Remove(g);
            }
        }
        public void ResetMessages()
        {
            using (new WriterLock(m_rwl))
            {
                m_pending_sync.Clear();
            }
        }

        /// <summary>
        /// Takes only the read lock, so several threads can query at once while no writer holds it.
        /// </summary>
        public bool ContainsSyncMessage(Guid mid)
        {
            using (new ReaderLock(m_rwl))
                return m_pending_sync.Contains(mid);
        }
    }
}
