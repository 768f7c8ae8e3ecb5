using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using MonoTorrent.BEncoding;
using MonoTorrent.Common;

namespace Com.EltaNex.Common.P2P
{
    /// <summary>
    /// A content of a group shared as a torrent of one file, "&lt;content id&gt;.ct". Its info hash
    /// comes from the group, the content and the content's transfer properties, so every member holding
    /// the same version of a content names the same torrent.
    /// </summary>
    public class SETorrent : Torrent
    {
        private readonly Guid m_gid;
        private readonly Guid m_did;
        private readonly Guid m_cid;
        private Dictionary<String, Object> m_props;

        public SETorrent(Guid gid, Guid did, Guid cid, long size, int pieceLength, Dictionary<String, Object> props)
        {
            m_gid = gid;
            m_did = did;
            m_cid = cid;
            name = cid + ".ct";
            SetPieces(size, pieceLength, null);
            Properties = props;
        }

        public Guid GroupId { get { return m_gid; } }
        public Guid DocumentId { get { return m_did; } }
        public Guid ContentId { get { return m_cid; } }

        /// <summary>The content's transfer properties; setting them renames the torrent (new info hash).</summary>
        public Dictionary<String, Object> Properties
        {
            get { return m_props; }
            set
            {
                m_props = value;
                infoHash = GetInfoHash(m_gid, m_cid, value);
            }
        }

        /// <summary>Size and piece length learnt from an announce; piece hashes come later from a holder.</summary>
        public void LoadState(long fileSize, int pieceSize)
        {
            SetPieces(fileSize, pieceSize, null);
        }

        /// <summary>SHA-1 of the bencoded group id, content id and properties (numbers as numbers, bytes in base64, the rest as text).</summary>
        public static byte[] GetInfoHash(Guid gid, Guid cid, Dictionary<String, Object> props)
        {
            BEncodedDictionary p = new BEncodedDictionary();
            if (props != null)
                foreach (KeyValuePair<String, Object> kv in props)
                    p.Add(new BEncodedString(kv.Key), ToBEncoded(kv.Value));

            BEncodedDictionary d = new BEncodedDictionary();
            d.Add(new BEncodedString("gid"), new BEncodedString(gid.ToString()));
            d.Add(new BEncodedString("cid"), new BEncodedString(cid.ToString()));
            d.Add(new BEncodedString("props"), p);

            using (SHA1 sha = SHA1.Create())
                return sha.ComputeHash(d.Encode());
        }

        internal static IBEncodedValue ToBEncoded(Object value)
        {
            if (value is int || value is long)
                return new BEncodedNumber(Convert.ToInt64(value));
            if (value is byte[])
                return new BEncodedString(Convert.ToBase64String((byte[])value));
            return new BEncodedString(value == null ? String.Empty : value.ToString());
        }
    }
}
