/*
 * Network message carrying a synchronization step and a list of message GUIDs. Encode writes a
 * 4-byte big-endian length, the 0x7F identifier, the step byte and 16 bytes per GUID. Decode reads
 * from the step byte onward, and ByteLength reports the full encoded size. Static helpers pack
 * DateTime ticks into the first 8 bytes of a GUID and read them back.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Com.EltaNex.Common.ToolBox;
using Com.DrareNor.Network.Message;

namespace Com.EltaNex.Common.VirtualSpaceService.Message
{
    public class SynchronizationMessage : INetMessage
    {
        public const byte MessageId = 0x7F;
        private Guid[] m_msg_list;
        private SynchroStep m_step;

        /// <summary>
        /// A default instance has no GUID list, so ByteLength throws until Decode fills it.
        /// </summary>
        public SynchronizationMessage() { m_step = SynchroStep.Unknown; }
        public SynchronizationMessage(List<Guid> msgs, SynchroStep step)
        {
            Assert.IsValid(msgs);
            // ToArray copies the list, so later changes to the caller's list are not seen; the
            // array overload below keeps the caller's array itself.
            m_msg_list = msgs.ToArray();
            m_step = step;
        }

        public SynchronizationMessage(Guid[] msgs, SynchroStep step)
        {
            Assert.IsValid(msgs);
            m_msg_list = msgs;
            m_step = step;
        }

        public SynchronizationMessage(Guid msg, SynchroStep step)
        {
            Assert.IsValid(msg);
            m_msg_list = new Guid[] { msg };
            m_step = step;
        }

        public int Encode(byte[] buffer, int offset)
        {
            // The length counts the identifier byte, the step byte and the GUIDs, but not the 4
            // length bytes. Two GUIDs give 34, and 38 bytes are written in all.
            int len = (16 * m_msg_list.Length) + 2;
            /*
			 * Prepend the length. We need an extra 4 bytes for this.
			 */
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(len)), 0, buffer, offset, 4);
            /*
			 * Put the message ID at the right location
			 */
            buffer[offset + 4] = MessageId;
            buffer[offset + 5] = (byte)m_step;

            for (int i = 0; i < m_msg_list.Length; i++)
                Buffer.BlockCopy(m_msg_list[i].ToByteArray(), 0, buffer, offset + 6 + (i * 16), 16);

            return (len + 4);
        }

        public int Encode(ArraySegment<byte> buffer, int offset)
        {
            int len = (16 * m_msg_list.Length) + 2;
            /*
			 * Prepend the length. We need an extra 4 bytes for this.
			 */
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(len)), 0, buffer.Array, buffer.Offset + offset, 4);
            /*
			 * Put the message ID at the right location
			 */
            buffer.Array[buffer.Offset + offset + 4] = MessageId;
            buffer.Array[buffer.Offset + offset + 5] = (byte)m_step;

            for (int i = 0; i < m_msg_list.Length; i++)
                Buffer.BlockCopy(m_msg_list[i].ToByteArray(), 0, buffer.Array, buffer.Offset + offset + 6 + (i * 16), 16);

            return (len + 4);
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            // The buffer at offset starts with the step byte; length counts that byte plus the
            // GUID bytes.
            m_step = (SynchroStep)buffer[offset];

            // Example: a length of 33 gives (33-1)/16 = 2 GUIDs, and leftover bytes under 16 are
            // ignored. With no GUIDs the list is left as it was.
            int cnt = (length - 1) / 16;
            if (cnt > 0)
            {
                m_msg_list = new Guid[cnt];
                // One scratch array is reused for every GUID; each Guid value takes its bytes when
                // it is constructed.
                byte[] g = new byte[16];
                for (int i = 0; i < cnt; i++)
                {
                    Array.Copy(buffer, offset + 1 + (i * 16), g, 0, 16);
                    m_msg_list[i] = new Guid(g);
                }
            }
        }
        public void Decode(ArraySegment<byte> buffer, int offset, int length)
        {
            m_step = (SynchroStep)buffer.Array[buffer.Offset + offset];

            int cnt = (length - 1) / 16;
            if (cnt > 0)
            {
                m_msg_list = new Guid[cnt];
                byte[] g = new byte[16];
                for (int i = 0; i < cnt; i++)
                {
                    Array.Copy(buffer.Array, buffer.Offset + offset + 1 + (i * 16), g, 0, 16);
                    m_msg_list[i] = new Guid(g);
                }
            }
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
                if (m_msg_list == null)
                    throw new ArgumentException("not_initialized");

                // Matches Encode's return value: 16 per GUID, plus 4 length bytes, the identifier
                // and the step.
                return (16 * m_msg_list.Length) + 6;
            }
        }

        #endregion

        public SynchroStep Step { get { return m_step; } }
        public Guid[] MessageIDs { get { return m_msg_list; } }

        public static DateTime GetDateFromGuid(Guid guid)
        {
            // Reads the first 8 bytes as ticks, the inverse of GetGuidFromDate.
            return new DateTime(BitConverter.ToInt64(guid.ToByteArray(), 0));
        }

        public static int GetFlagFromGuid(Guid guid)
        {
            // Reads bytes 8 to 11 as an int; for a GUID made by GetGuidFromDate these are zero, so
            // the flag is 0.
            return BitConverter.ToInt32(guid.ToByteArray(), 8);
        }

        public static Guid GetGuidFromDate(DateTime d)
        {
            byte[] buf = new byte[16];
            Buffer.BlockCopy(BitConverter.GetBytes(d.Ticks), 0, buf, 0, 8);
            return new Guid(buf);
        }
    }
}
