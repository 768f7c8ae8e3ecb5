using System;
using System.Net;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.ToolBox;
using Com.DrareNor.Network.Message;

namespace Com.EltaNex.Common.VirtualSpaceService.Message
{
    /// <summary>
    /// Frames a redo-log entry as a 4-byte big-endian length, the type byte 0x84, then the
    /// serialized entry. The length counts the type byte but not itself.
    /// </summary>
    public class ForwardMessage : INetMessage
    {
        public const byte MessageId = 0x84;
        private IRedoLogEntry m_msg;

        public ForwardMessage() {m_msg = null;}
        public ForwardMessage(IRedoLogEntry msg)
        {
            Assert.IsValid(msg);
            m_msg = msg;
        }

        public IRedoLogEntry RedoLogEntry { get { return m_msg; } }

        public int Encode(byte[] buffer, int offset)
        {
            // An entry with an empty MessageId is refused before anything is written to the
            // buffer.
            if (m_msg.MessageId == default(Guid))
                throw new ArgumentException("not_initialized");

            // Example: a 100-byte entry gives len 101, and 105 bytes are written, the same as
            // ByteLength.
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
        /// Same layout as the array overload; offset is counted from the segment's own Offset.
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
        /// Replaces the held entry with one parsed from the given range of the buffer.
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

                // Four length bytes plus the type byte on top of the entry, equal to what Encode
                // returns.
                return 5 + ReplayEntry.ByteLength(m_msg);
            }
        }

        #endregion
    }
}
