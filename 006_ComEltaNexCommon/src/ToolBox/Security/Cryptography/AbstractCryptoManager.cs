using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Com.EltaNex.Common.ToolBox.Security.Cryptography
{
    /// <summary>
    /// The key vault of the running peer: the Rijndael key and IV of each group it belongs to and
    /// the RSA keys (XML) of the peers it knows. Data for a group is crypted with the group's key;
    /// data without a group (Guid.Empty) with the RSA key of the peer it is meant for. A missing key
    /// throws CreditNotFoundException. One vault per process: GetManager().
    /// </summary>
    public class AbstractCryptoManager
    {
        /// <summary>
        /// Plain bytes per RSA block: a 1024-bit key less 11 bytes of PKCS#1 padding.
        /// </summary>
        private const int RSA_BLOCK_SIZE = 117;

        private static readonly AbstractCryptoManager s_manager = new AbstractCryptoManager();

        private readonly Dictionary<Guid, Credit> m_groups = new Dictionary<Guid, Credit>();
        private readonly Dictionary<Guid, string[]> m_peers = new Dictionary<Guid, string[]>();

        protected AbstractCryptoManager()
        {
        }

        public static AbstractCryptoManager GetManager()
        {
            return s_manager;
        }

        public void AddGroup(Guid gid, byte[] key, byte[] iv)
        {
            lock (m_groups) m_groups[gid] = new Credit(key, iv);
        }

        public void RemoveGroup(Guid gid)
        {
            lock (m_groups) m_groups.Remove(gid);
        }

        /// <summary>
        /// The group's key, or null when this peer holds none.
        /// </summary>
        public Credit GetGroup(Guid gid)
        {
            Credit c;
            lock (m_groups) m_groups.TryGetValue(gid, out c);
            return c;
        }

        /// <summary>
        /// privateKey is empty for any peer but the local one.
        /// </summary>
        public void AddPeer(Guid pid, string privateKey, string publicKey)
        {
            lock (m_peers) m_peers[pid] = new string[] { privateKey, publicKey };
        }

        public void RemovePeer(Guid pid)
        {
            lock (m_peers) m_peers.Remove(pid);
        }

        public byte[] EncryptData(Guid gid, Guid tpid, byte[] data)
        {
            if (gid != Guid.Empty)
            {
                using (SymmetricAlgorithm sa = GetGroupAlgorithm(gid))
                    return SymmetricHelper.CryptData(sa, data, 0, data.Length);
            }
            return EncryptPeer(GetPeerKey(tpid, 1), data, 0, data.Length);
        }

        /// <summary>
        /// Without a group, tpid is the local peer, whose private key opens the data.
        /// </summary>
        public byte[] DeCryptData(Guid gid, Guid tpid, byte[] data)
        {
            if (gid != Guid.Empty)
            {
                using (SymmetricAlgorithm sa = GetGroupAlgorithm(gid))
                    return SymmetricHelper.DeCryptData(sa, data, 0, data.Length);
            }
            return DecryptPeer(GetPeerKey(tpid, 0), data, 0, data.Length);
        }

        /// <summary>
        /// MD5 of the data (16 bytes).
        /// </summary>
        public byte[] ComputeHash(byte[] data)
        {
            using (MD5 md5 = MD5.Create()) return md5.ComputeHash(data);
        }

        public byte[] EncryptPeer(string publicKey, byte[] data, int offset, int count)
        {
            return new RSAHelper(RSA_BLOCK_SIZE).Encrypt(publicKey, data, offset, count);
        }

        public byte[] DecryptPeer(string privateKey, byte[] data, int offset, int count)
        {
            return new RSAHelper(RSA_BLOCK_SIZE).Decrypt(privateKey, data, offset, count);
        }

        private SymmetricAlgorithm GetGroupAlgorithm(Guid gid)
        {
            Credit c = GetGroup(gid);
            if (c == null) throw new CreditNotFoundException("no_group_key " + gid);
            SymmetricAlgorithm sa = Rijndael.Create();
            sa.Key = c.Key;
            sa.IV = c.IV;
            return sa;
        }

        private string GetPeerKey(Guid pid, int index)
        {
            string[] keys;
            lock (m_peers) m_peers.TryGetValue(pid, out keys);
            if (keys == null || String.IsNullOrEmpty(keys[index])) throw new CreditNotFoundException("no_peer_key " + pid);
            return keys[index];
        }
    }
}
