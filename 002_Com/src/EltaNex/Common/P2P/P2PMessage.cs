using System;
using System.Net;
using System.Text;
using MonoTorrent.Client;
using MonoTorrent.Client.PeerMessages;
using Com.EltaNex.Common.FileTransfer.Message;

namespace Com.EltaNex.Common.P2P
{
    /// <summary>
    /// Type byte (after the length) of each message of the peer-to-peer links, read by SynchroManager.
    /// </summary>
    public enum SEP2PMsgTypes : byte
    {
        File = FileMessage.MessageId,
        Synchronize = SynchronizationMessage.MessageId,
        Replay = Message.ReplayMessage.MessageId,
        FileTransfert = FileTransfertMessage.MessageId,
        P2P = P2PMessage.MessageId,
        Forward = Message.ForwardMessage.MessageId
    }

    /// <summary>
    /// Search, online and announce/scrape messages: an id (search, content or peer), a step, a
    /// time to live and a UTF-8 text. Body: id (16), step (1), ttl (1), text.
    /// </summary>
    public class P2PMessage : IPeerMessageInternal
    {
        public const byte MessageId = 0x82;

        private Guid m_id;
        private P2PStep m_step;
        private byte m_ttl;
        private byte[] m_bytes;

        public P2PMessage()
        {
        }

        public P2PMessage(Guid id, string data, P2PStep step)
            : this(id, data, 0, step)
        {
        }

        public P2PMessage(Guid id, string data, byte ttl, P2PStep step)
            : this(id, Encoding.UTF8.GetBytes(data ?? String.Empty), ttl, step)
        {
        }

        public P2PMessage(Guid id, byte[] data, byte ttl, P2PStep step)
        {
            m_id = id;
            m_step = step;
            m_ttl = ttl;
            m_bytes = data ?? new byte[0];
        }

        public Guid Id { get { return m_id; } }
        public P2PStep Step { get { return m_step; } }
        /// <summary>
        /// Only the low byte is kept, so a TTL of 300 is stored as 44.
        /// </summary>
        public int TTL { get { return m_ttl; } set { m_ttl = (byte)value; } }
        public byte[] Bytes { get { return m_bytes; } }
        /// <summary>
        /// Data is null only after the parameterless constructor and before Decode. Encode and
        /// ByteLength need Decode to have run first.
        /// </summary>
        public string Data { get { return m_bytes == null ? null : Encoding.UTF8.GetString(m_bytes); } }

        public int Encode(byte[] buffer, int offset)
        {
            // The length prefix counts the type byte, the 16-byte id, the step and the ttl (1 + 16
            // + 2) plus the text, but not its own 4 bytes. For the text "abc" it is 22, and 26
            // bytes are written.
            int length = 1 + 16 + 2 + m_bytes.Length;
            // The length is written in network (big-endian) byte order, as four bytes at offset.
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(length)), 0, buffer, offset, 4);
            buffer[offset + 4] = MessageId;
            Buffer.BlockCopy(m_id.ToByteArray(), 0, buffer, offset + 5, 16);
            buffer[offset + 21] = (byte)m_step;
            buffer[offset + 22] = m_ttl;
            Buffer.BlockCopy(m_bytes, 0, buffer, offset + 23, m_bytes.Length);
            return length + 4;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            byte[] id = new byte[16];
            Array.Copy(buffer, offset, id, 0, 16);
            m_id = new Guid(id);
            m_step = (P2PStep)buffer[offset + 16];
            m_ttl = buffer[offset + 17];
            // Here length counts the body from the id onward: 18 fixed bytes, and the rest is
            // text. A length of 21 gives 3 text bytes; a length below 18 throws.
            m_bytes = new byte[length - 18];
            Array.Copy(buffer, offset + 18, m_bytes, 0, m_bytes.Length);
        }

        public void Handle(PeerConnectionID id)
        {
            throw new NotSupportedException();
        }

        public int ByteLength
        {
            // This must equal what Encode returns: 23 plus the text length.
            get { return 4 + 1 + 16 + 2 + m_bytes.Length; }
        }
    }

    /// <summary>
    /// A step of a content transfer between two peers (cannot send, with the method proposed
    /// instead). Body: content id (16), group id (16), step (1), proposed method id (16).
    /// </summary>
    public class FileTransfertMessage : IPeerMessageInternal
    {
        public const byte MessageId = 0x81;

        private Guid m_cid;
        private Guid m_gid;
        private Guid m_method;
        private FileTransfertStep m_step;

        public FileTransfertMessage()
        {
        }

        public FileTransfertMessage(Guid cid, Guid gid, object method, FileTransfertStep step)
        {
            m_cid = cid;
            m_gid = gid;
            // A null method is sent as Guid.Empty. Any object that is not a Guid throws on the
            // cast.
            m_method = method == null ? Guid.Empty : (Guid)method;
            m_step = step;
        }

        public Guid ContentId { get { return m_cid; } }
        public Guid GroupId { get { return m_gid; } }
        public Guid Method { get { return m_method; } }
        public FileTransfertStep Step { get { return m_step; } }

        public int Encode(byte[] buffer, int offset)
        {
            // The prefix is always 50: type byte, two ids, step and method (1 + 16 + 16 + 1 + 16).
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(ByteLength - 4)), 0, buffer, offset, 4);
            buffer[offset + 4] = MessageId;
            Buffer.BlockCopy(m_cid.ToByteArray(), 0, buffer, offset + 5, 16);
            Buffer.BlockCopy(m_gid.ToByteArray(), 0, buffer, offset + 21, 16);
            buffer[offset + 37] = (byte)m_step;
            Buffer.BlockCopy(m_method.ToByteArray(), 0, buffer, offset + 38, 16);
            return ByteLength;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            byte[] id = new byte[16];
            Array.Copy(buffer, offset, id, 0, 16);
            m_cid = new Guid(id);
            // The id array is reused; each Guid takes its own copy of the bytes, so the previous
            // id is kept.
            Array.Copy(buffer, offset + 16, id, 0, 16);
            m_gid = new Guid(id);
            // Offsets are those of Encode less the 5-byte header. Length is not checked, so 49
            // bytes must follow offset.
            m_step = (FileTransfertStep)buffer[offset + 32];
            Array.Copy(buffer, offset + 33, id, 0, 16);
            m_method = new Guid(id);
        }

        public void Handle(PeerConnectionID id)
        {
            throw new NotSupportedException();
        }

        public int ByteLength
        {
            get { return 4 + 1 + 16 + 16 + 1 + 16; }
        }
    }
}
