/*
 * Defines the header that precedes network messages: a fragment-type byte, routing ids (message,
 * sender group and peer, target group and peer), a 16-byte hash, a causal event type, a length, a
 * fragment index and an encryption flag. Serialize and Deserialize write and read these fields in
 * one fixed order, 110 bytes in all. Any failure while reading surfaces as
 * MHSerializationException. IsForMe decides whether a header addresses a given group and peer, and
 * Equals matches headers by identity and destination. The sender address, port and attached
 * parameters live only in memory and are never written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Configuration;

namespace Com.EltaNex.Common.Network
{
    [System.Serializable()]
    public class MessageHeader
    {
        /* Flags in header */
        public const byte FRAGMENT_MESSAGE = 0x02;
        public const byte FRAGMENT_ASK_RESEND = 0x03;
        public const byte FRAGMENT_ANSWER_RESEND = 0x04;
        /* Variables */
        private byte[] m_from_ip;
        private int m_from_port;
        private byte m_frag_type;
        private Guid m_message_id;
        private Guid m_from_group_id; // redundant information
        private Guid m_from_peer_id;  // redundant
        /// <summary>
        /// Kept at 16 bytes: it starts that size here, the copy constructor clones it and the
        /// HashValue setter checks its length.
        /// </summary>
        byte[] m_hash_value = new byte[16];
        private Guid m_to_group_id;
        private Guid m_to_peer_id;
        private CausalEventType m_cet;
        private int m_length;
        private int m_frag_idx;
        private bool m_encrypt; // whether the message should be encrypted or not
        private List<int> m_params = null;
        /* Constructor */
        public MessageHeader(MessageHeader mh)
        {
            // Copies every serialized field and clones the hash array, so the two headers do not
            // share it. FromIP, FromPort and AttachedParameters are not copied and keep their
            // defaults.
            m_frag_type = mh.m_frag_type;
            m_message_id = mh.m_message_id;
            m_from_group_id = mh.m_from_group_id;
            m_from_peer_id = mh.m_from_peer_id;
            m_hash_value = (byte[])mh.m_hash_value.Clone();
            m_to_group_id = mh.m_to_group_id;
            m_to_peer_id = mh.m_to_peer_id;
            m_cet = mh.m_cet;
            m_length = mh.m_length;
            m_frag_idx = mh.m_frag_idx;
            m_encrypt = mh.m_encrypt;
        }

        public MessageHeader(Guid mid, byte t, Guid fpi, Guid tgi, Guid tpi, CausalEventType cet)
        {
            m_frag_type = t;
            m_message_id = mid;
            // The sender group is taken from the target group argument, so both start equal.
            m_from_group_id = tgi;
            m_from_peer_id = fpi;
            m_to_group_id = tgi;
            m_to_peer_id = tpi;
            m_cet = cet;
            // Length and fragment index start at -1 until they are set through their properties or
            // replaced at write time by the three-argument Serialize.
            m_length = -1;
            m_frag_idx = -1;
            m_encrypt = false;
        }

        public MessageHeader(BinaryReader br)
        {
            Deserialize(br);
        }

        #region accessors
        public Byte[] FromIP
        {
            get { return (m_from_ip); }
            // A null assignment is ignored and the previous address is kept.
            set { if(value != null) m_from_ip = value; }
        }

        public int FromPort
        {
            get { return m_from_port; }
            // Zero or negative ports are ignored.
            set { if (value > 0) m_from_port = value; }
        }

        public Byte FragmentType
        {
            get { return (m_frag_type); }
            set { m_frag_type = value; }
        }

        public Guid MessageID
        {
            get { return (m_message_id); }
            set { m_message_id = value; }
        }

        public Guid FromGroupID
        {
            get { return (m_from_group_id); }
            set { m_from_group_id = value; }
        }

        public Guid FromPeerID
        {
            get { return (m_from_peer_id); }
            set { m_from_peer_id = value; }
        }
        
        public Byte[] HashValue 
        { 
            get { return (m_hash_value); } 
            set
            {
                if (value.Length != 16)
                    throw new ArgumentOutOfRangeException("value", "Hash value must be 128 bit length");

                m_hash_value = value;
            }
        }

        // Specification that whether message should be encrypted or not
        public bool Encrypt
        {
            get { return (m_encrypt); }
            set { m_encrypt = value; }
        }

        #endregion

        #region Message Specific Field Accessor
        public Guid ToGroupID
        {
            get { return (m_to_group_id); }
            set { m_to_group_id = value; }
        }

        public Guid ToPeerID
        {
            get { return (m_to_peer_id); }
            set { m_to_peer_id = value; }
        }

        public CausalEventCategory Category
        {
            // The event type divided by 65536 gives the category; for example, a type value of
            // 131077 (0x20005) yields category 2.
            get { return (CausalEventCategory)((int)m_cet / 65536); }
        }

        public CausalEventType Type
        {
            get { return (m_cet); }
        }

        public int Length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public int FragmentIdx
        {
            get { return m_frag_idx; }
            set { m_frag_idx = value; }
        }

        public List<int> AttachedParameters
        {
            get { return (m_params); }
            set { m_params = value; }
        }
        #endregion

        #region Serializer
        public void Deserialize(BinaryReader br)
        {
            try
            {
                if (br == null)
                    throw new ArgumentNullException(
                        LocalizedString.Get("invalid_object"));

                // The order must match both Serialize overloads: 1 fragment byte, five 16-byte
                // Guids, the 16-byte hash, three Int32 values and one Boolean.
                m_frag_type = br.ReadByte();
                m_message_id = new Guid(br.ReadBytes(16));
                m_from_group_id = new Guid(br.ReadBytes(16));
                m_from_peer_id = new Guid(br.ReadBytes(16));
                m_to_group_id = new Guid(br.ReadBytes(16));
                m_to_peer_id = new Guid(br.ReadBytes(16));
                // Goes through the property, so a truncated stream, where ReadBytes returns fewer
                // than 16 bytes, throws here and is wrapped below.
                HashValue = br.ReadBytes(16);
                m_cet = (CausalEventType)br.ReadInt32();
                m_length = br.ReadInt32();
                m_frag_idx = br.ReadInt32();
                m_encrypt = br.ReadBoolean();
            }
            catch (Exception e)
            {
                // Every failure, including the null-reader check and end of stream, is rethrown as
                // MHSerializationException with the original exception inside.
                throw new MHSerializationException(e);
            }
        }

        /// <summary>
        /// Writes the same layout as the parameterless overload but puts the supplied length and
        /// fragment index on the wire instead of the stored ones, and leaves the fields unchanged.
        /// For example, a header holding -1, -1 can be written as 500, 3 for one fragment.
        /// </summary>
        public void Serialize(BinaryWriter bw, int length, int frag_idx)
        {
            if (bw == null || length < 0 || frag_idx < 0)
                throw new ArgumentNullException(
                    LocalizedString.Get("invalid_object"));

            bw.Write(m_frag_type);
            bw.Write(m_message_id.ToByteArray());
            bw.Write(m_from_group_id.ToByteArray());
            bw.Write(m_from_peer_id.ToByteArray());
            bw.Write(m_to_group_id.ToByteArray());
            bw.Write(m_to_peer_id.ToByteArray());
            bw.Write(m_hash_value);
            bw.Write((int)m_cet);
            bw.Write(length);
            bw.Write(frag_idx);
            bw.Write(m_encrypt);
        }

        public void Serialize(BinaryWriter bw)
        {
            if (bw == null)
                throw new ArgumentNullException(
                    LocalizedString.Get("invalid_object"));

            bw.Write(m_frag_type);
            bw.Write(m_message_id.ToByteArray());
            bw.Write(m_from_group_id.ToByteArray());
            bw.Write(m_from_peer_id.ToByteArray());
            bw.Write(m_to_group_id.ToByteArray());
            bw.Write(m_to_peer_id.ToByteArray());
            bw.Write(m_hash_value);
            bw.Write((int)m_cet);
            bw.Write(m_length);
            bw.Write(m_frag_idx);
            bw.Write(m_encrypt);
        }
        #endregion

        #region Comparators
        /// <summary>
        /// Routing test: an empty target group matches everyone; otherwise the group must equal g.
        /// Then an empty target peer matches the whole group, while a set peer must equal p. For
        /// example, group G with an empty peer accepts (G, any peer) but rejects (H, any peer).
        /// </summary>
        public bool IsForMe(Guid g, Guid p)
        {
            if (m_to_group_id == Guid.Empty)
                return (true);
            else if (m_to_group_id != g)
                return (false);
            else if (m_to_peer_id == Guid.Empty)
                return (true);
            else
                return (m_to_peer_id == p);
        }

        /// <summary>
        /// This is an overload, not an override of Object.Equals. Two headers match when message
        /// id, target group, target peer and event type agree, whatever their sender, hash or
        /// fragment fields.
        /// </summary>
        public bool Equals(MessageHeader mh)
        {
            return (m_message_id == mh.m_message_id
                    && m_to_group_id == mh.m_to_group_id
                    && m_to_peer_id == mh.m_to_peer_id
                    && m_cet == mh.m_cet);
        }
        #endregion
    }

    /// <summary>
    /// Wraps any error raised while reading a header, with a fixed message.
    /// </summary>
    public class MHSerializationException : Exception
    {
        public MHSerializationException(Exception innerException)
            : base(MESSAGE, innerException)
        {
        }

        static readonly string MESSAGE = "Error occured in message deserialization";
    }
}
