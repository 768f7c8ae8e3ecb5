using System;
using System.Net;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.DrareNor.Network.Message;

namespace Com.EltaNex.Common.VirtualSpaceService.Message
{
    /// <summary>
    /// Same framing as ForwardMessage but with type byte 0x80: 4-byte big-endian length, type byte,
    /// serialized entry; the length includes the type byte.
    /// </summary>
    public class ReplayMessage : INetMessage
    {
        public const byte MessageId = 0x80;
        private IRedoLogEntry m_msg;

        public ReplayMessage() { m_msg = null; }
        public ReplayMessage(IRedoLogEntry msg)
        {
            Assert.IsValid(msg);
            m_msg = msg;
        }

        public IRedoLogEntry RedoLogEntry { get { return m_msg; } }

        public int Encode(byte[] buffer, int offset)
        {
            // Refused before writing, so an entry without a MessageId never reaches the buffer.
            if (m_msg.MessageId == default(Guid))
                throw new ArgumentException("not_initialized");

            // Example: a 60-byte entry gives len 61 and 65 bytes written, matching ByteLength.
            int len = 1 + ReplayEntry.ByteLength(m_msg);
            /*
             * Prepend the length. We need an extra 4 bytes for this.
             */
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(len)), 0, buffer, offset, 4);
            /*
             * Put the message ID at the right location
             */
            buffer[offset + 4] = MessageId;
            /*
             * Put the message at passed position
             */
            Buffer.BlockCopy(ReplayEntry.GetBytes(m_msg), 0, buffer, (offset + 5), (len - 1));
            /*
             * Return the number of bytes we encoded. We had 4/5 more at
             * the begining.
             */
            return (len + 4);
        }

        /// <summary>
        /// Identical layout; all positions are shifted by the segment's Offset plus offset.
        /// </summary>
        public int Encode(ArraySegment<byte> buffer, int offset)
        {
            if (m_msg.MessageId == default(Guid))
                throw new ArgumentException("not_initialized");

            int len = 1 + ReplayEntry.ByteLength(m_msg);
            /*
             * Prepend the length. We need an extra 4 bytes for this.
             */
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(len)), 0, buffer.Array, buffer.Offset + offset, 4);
            /*
             * Put the message ID at the right location
             */
            buffer.Array[buffer.Offset + offset + 4] = MessageId;
            /*
             * Put the message at passed position
             */
            Buffer.BlockCopy(ReplayEntry.GetBytes(m_msg), 0, buffer.Array, buffer.Offset + offset + 5, (len - 1));
            /*
             * Return the number of bytes we encoded. We had 4/5 more at
             * the begining.
             */
            return (len + 4);
        }

        /// <summary>
        /// Overwrites the held entry with one parsed from offset for length bytes.
        /// </summary>
        public void Decode(byte[] buffer, int offset, int length)
        {
            m_msg = ReplayEntry.FromBytes(buffer, offset, length);
        }
        public void Decode(ArraySegment<byte> buffer, int offset, int length)
        {
            m_msg = ReplayEntry.FromBytes(buffer.Array, buffer.Offset + offset, length);
        }

        #region INetMessage Members

        short INetMessage.MessageId
        {
            get { return MessageId; }
        }

        public int ByteLength
        {
            get
            {
                if (m_msg.MessageId == default(Guid))
                    throw new ArgumentException("not_initialized");

                // Entry size plus 5 header bytes (length prefix and type byte), equal to Encode's
                // return value.
                return 5 + ReplayEntry.ByteLength(m_msg);
            }
        }

        #endregion
    }
}
