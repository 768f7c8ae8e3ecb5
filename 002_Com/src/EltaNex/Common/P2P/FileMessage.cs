/*
 * Wraps a group-scoped content exchange as a MonoTorrent peer message with id 126. It carries a
 * content Guid, a group Guid, an integer step and an opaque payload. The payload is either given
 * as raw bytes or built by bencoding a property dictionary, and BEncodedData decodes it back.
 * Encode writes a 4-byte big-endian length, the id byte, both Guids, the step and the payload.
 * Decode starts reading at the first Guid, so its offset and length exclude the prefix and id byte
 * that Encode writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using MonoTorrent.BEncoding;
using MonoTorrent.Client;
using MonoTorrent.Client.PeerMessages;

namespace Com.EltaNex.Common.P2P
{
    public class FileMessage : IPeerMessageInternal, IPeerMessage
    {
        //********************************
        // Variables
        //********************************
        private Guid m_id;
        private Guid m_gid;
        private int m_step = 0;
        private byte[] m_buffer = null;

        public const byte MessageId = 126;


        //********************************
        // Public Functions
        //********************************
        public FileMessage()
        {
        }
        /// <summary>
        /// Values are mapped to bencoded types: int and long become numbers, byte arrays become
        /// Base64 strings, and anything else becomes its ToString text. The encoded dictionary then
        /// becomes the payload.
        /// </summary>
        public FileMessage(Guid cid, Guid gid, int step, Dictionary<string, object> props)
        {
            if (cid == Guid.Empty || gid == Guid.Empty)
                throw new ArgumentException();
            
            // Save data
            m_id = cid;
            m_gid = gid;
            m_step = step;
            // Encode data
            BEncodedDictionary dic = new BEncodedDictionary();
            if (props != null)
                foreach (KeyValuePair<string, object> kvp in props)
                    if (kvp.Value is int || kvp.Value is long)
                        dic.Add(new BEncodedString(kvp.Key), new BEncodedNumber(Convert.ToInt64(kvp.Value)));
                    else if (kvp.Value is byte[])
                        dic.Add(new BEncodedString(kvp.Key), Convert.ToBase64String((byte[])kvp.Value));
                    else
                        dic.Add(new BEncodedString(kvp.Key), kvp.Value.ToString());
            m_buffer = dic.Encode();
        }
        public FileMessage(Guid cid, Guid gid, int step, byte[] data)
        {
            if (cid == Guid.Empty || gid == Guid.Empty || data == null)
                throw new ArgumentException();
            
            m_id = cid;
            m_gid = gid;
            m_step = step;
            m_buffer = data;
        }

        public int Encode(byte[] buffer, int offset)
        {
            if (m_buffer == null)
                throw new System.IndexOutOfRangeException();
            
            // The length excludes its own 4-byte prefix and covers the id byte, two 16-byte Guids,
            // the 4-byte step and the payload. For a 10-byte payload it is 47, and Encode returns
            // 51, the same as ByteLength.
            int length = 1 + 16 + 16 + 4 + m_buffer.Length;
            Buffer.BlockCopy(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(length)), 0, buffer, offset, 4);    // Message length:
            buffer[offset + 4] = MessageId;
            Buffer.BlockCopy(m_id.ToByteArray(), 0, buffer, offset + 5, 16);
            Buffer.BlockCopy(m_gid.ToByteArray(), 0, buffer, offset + 5 + 16, 16);
            // Step is written in host byte order, unlike the big-endian length prefix, and Decode
            // reads it back with BitConverter in the same order.
            Buffer.BlockCopy(BitConverter.GetBytes(m_step), 0, buffer, offset + 4 + 1 + 16 + 16, 4);
            Buffer.BlockCopy(m_buffer, 0, buffer, offset + 4 + 1 + 16 + 16 + 4, m_buffer.Length);

            return length + 4;
        }
        public void Decode(byte[] buffer, int offset, int length)
        {
            byte[] bytes = new byte[16];

            Array.Copy(buffer, offset, bytes, 0, 16);
            m_id = new Guid(bytes);

            Array.Copy(buffer, offset + 16, bytes, 0, 16);
            m_gid = new Guid(bytes);

            m_step = BitConverter.ToInt32(buffer, offset + 32);

            // 36 is the two Guids plus the step; everything after them within length is the
            // payload.
            m_buffer = new byte[length - 36];
            Array.Copy(buffer, offset + 36, m_buffer, 0, m_buffer.Length);
        }

        public void Handle(PeerConnectionID id)
        {
            throw new NotSupportedException();
        }

        //********************************
        // Public Properties
        //********************************
        public int ByteLength
        {
            get
            {
                return 4 + 1 + 16 + 16 + 4 + m_buffer.Length;
            }
        }

        public Guid ContentId
        {
            get { return m_id; }
        }

        public Guid GroupId
        {
            get { return m_gid; }
        }

        public byte[] RawData
        {
            get { return m_buffer; }
        }

        /// <summary>
        /// Decodes the payload afresh on each access; the as-cast gives null when the top-level
        /// bencoded value isn't a dictionary.
        /// </summary>
        public BEncodedDictionary BEncodedData
        {
            get
            {
                if (m_buffer == null)
                    throw new Exception("not_init");
                return BEncode.Decode(m_buffer) as BEncodedDictionary;
            }
        }

        public int Step
        {
            get { return m_step; }
        }
    }
}
