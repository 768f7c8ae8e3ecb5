/*
 * Frames a single redo-log entry as a peer wire message: a 4-byte big-endian length prefix, one
 * type byte, then the bytes produced by ReplayEntry. An instance is either built around an
 * existing entry and encoded, or created empty and filled by Decode; Handle is not supported.
 */
using System;
using System.Text;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Client;
using System.Net;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.P2P.Message
{
    public class ReplayMessage : IPeerMessageInternal
    {
        public const byte MessageId = 128;

        /// <summary>
        /// Stays null after the parameterless constructor until Decode runs, and Encode and
        /// ByteLength read it unconditionally, so such an instance needs Decode first.
        /// </summary>
        private IRedoLogEntry m_msg;

        public ReplayMessage()
        {
            m_msg = null;
        }

        public ReplayMessage(IRedoLogEntry msg)
        {
            Assert.IsValid(msg);
            m_msg = msg;
        }
        public IRedoLogEntry RedoLogEntry
        {
            get { return m_msg; }
        }

        /// <summary>The type byte the message is framed with.</summary>
        protected virtual byte TypeByte
        {
            get { return MessageId; }
        }

        #region IPeerMessageInternal Membres

        /// <summary>
        /// The prefix counts the type byte plus the entry. With a 40-byte entry, len is 41 and the
        /// type byte sits at offset+4. The entry starts at offset+5, and 45 is returned, the same
        /// as ByteLength.
        /// </summary>
        public int Encode(byte[] buffer, int offset)
        {
            if (m_msg.MessageId == Guid.Empty)
                throw new ArgumentException("not_initialized");

            int len = 1 + ReplayEntry.ByteLength(m_msg);
                                   
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(len)), 0, buffer, offset, 4);
            buffer[offset + 4] = TypeByte;

            Buffer.BlockCopy(ReplayEntry.GetBytes(m_msg), 0, buffer, offset + 5,  len - 1);

            return len + 4;
        }

        /// <summary>
        /// Hands the span unchanged to ReplayEntry.FromBytes and replaces any entry held before.
        /// </summary>
        public void Decode(byte[] buffer, int offset, int length)
        {
            m_msg = ReplayEntry.FromBytes(buffer, offset, length);
        }

        public void Handle(MonoTorrent.Client.PeerConnectionID id)
        {
            throw new NotSupportedException();
        }

        public int ByteLength
        {
            get
            {
                if (m_msg.MessageId == Guid.Empty)
                    throw new ArgumentException("not_initialized");

                return 5 + ReplayEntry.ByteLength(m_msg);
            }
        }

        #endregion
    }
}
