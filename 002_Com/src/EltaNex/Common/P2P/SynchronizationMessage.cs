/*
 * Defines two peer wire messages sharing one framing: a 4-byte big-endian length prefix counting
 * the bytes after it, then a one-byte message id and the body. SynchronizationMessage carries a
 * step code and a list of message Guids, and offers helpers that pack a timestamp and a flag into
 * a Guid. IdentityCheckMessage carries a padded IP address and two 32-byte random values exchanged
 * as challenge and reply. Decode reads only the body that follows the id byte, while Encode writes
 * the full frame.
 */
using System;
using System.Collections.Generic;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Client;
using System.Net;
using System.IO;
using MonoTorrent.Common;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.P2P
{
    public class SynchronizationMessage : IPeerMessageInternal
    {
        public const byte MessageId = 127;


        private Guid[] m_msg_list;
        private SynchronizationStep m_step;

        /// <summary>
        /// Leaves the Guid list null until Decode fills it; ByteLength throws on such an instance.
        /// </summary>
        public SynchronizationMessage()
        {
            m_step = SynchronizationStep.Unknown;
        }

        public SynchronizationMessage(List<Guid> msgs, SynchronizationStep step)
        {
            Assert.IsValid(msgs);

            m_msg_list = msgs.ToArray();
            m_step = step;
        }


        public SynchronizationMessage(Guid[] msgs, SynchronizationStep step)
        {
            Assert.IsValid(msgs);

            m_msg_list = msgs;
            m_step = step;
        }

        public SynchronizationMessage(Guid msg, SynchronizationStep step)
        {
            Assert.IsValid(msg);

            m_msg_list = new Guid[1];
            m_msg_list[0] = msg;
            m_step = step;
        }
        #region IPeerMessageInternal Membres

        public int Encode(byte[] buffer, int offset)
        {
            // The length counts the id byte, the step byte and 16 bytes per Guid. Two Guids give
            // 34 in the prefix, with the Guids at offset+6 and offset+22, and 38 returned, equal
            // to ByteLength.
            int length = 16 * m_msg_list.Length + 2;
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(length)), 0, buffer, offset, 4);

            buffer[offset + 4] = MessageId;
            buffer[offset + 5] = (byte) m_step;

            for (int i = 0; i < m_msg_list.Length; i ++)
            {
                Buffer.BlockCopy(m_msg_list[i].ToByteArray(), 0, buffer, offset + 6 + i * 16, 16);
            }
            return length + 4;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            // The body starts with the step byte, so Guids begin one byte in. A 33-byte body
            // yields (33-1)/16 = 2 Guids, and bytes past the last whole Guid are ignored.
            m_step = (SynchronizationStep) buffer[offset];
            int list_len = (length - 1) / 16;
            // With no whole Guid the list keeps its previous value, which is null on a fresh
            // instance.
            if (list_len <= 0)
                return;

            m_msg_list = new Guid[list_len];
            byte[] tmp = new byte[16];
            for (int i = 0; i < list_len; i++)
            {
                Array.Copy(buffer, offset + 1 + i * 16, tmp, 0, 16);
                m_msg_list[i] = new Guid(tmp);
            }
        }

        public void Handle(MonoTorrent.Client.PeerConnectionID id)
        {
            throw new NotSupportedException();
        }

        public int ByteLength
        {
            get 
            {
                if (m_msg_list == null)
                    throw new ArgumentException("not_initialized");

                return 16 * m_msg_list.Length + 6;
            }
        }

        #endregion

        public SynchronizationStep Step { get { return m_step; } }
        public Guid[] MessageIDs { get { return m_msg_list; } }


        
        /// <summary>
        /// Reads bytes 0 to 7 of the Guid as ticks, the inverse of GetGuidFromDate; the DateTime
        /// built from raw ticks has unspecified Kind.
        /// </summary>
        public static DateTime GetDateFromGuid(Guid guid)
        {
            return new DateTime(BitConverter.ToInt64(guid.ToByteArray(), 0));
        }
        public static int GetFlagFromGuid(Guid guid)
        {
            return BitConverter.ToInt32(guid.ToByteArray(), 8);
        }
        /// <summary>
        /// Bytes 0 to 7 hold the ticks and bytes 8 to 11 the flag, in BitConverter's machine byte
        /// order. Bytes 12 to 15 are left untouched, and GetDateFromGuid and GetFlagFromGuid read
        /// the first two fields back.
        /// </summary>
        public static Guid GetGuidFromDate(DateTime d, int flag)
        {
            byte[] tmp = new byte[16];
            Buffer.BlockCopy(BitConverter.GetBytes(d.Ticks), 0, tmp, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(flag), 0, tmp, 8, 4);
            return new Guid(tmp);
        }
    }

    public class IdentityCheckMessage : IPeerMessageInternal
    {
        public const byte MessageId = 125;

        private byte[] ip;
        private byte[] alea;
        private byte[] alea2 = null;

        private bool validated = false;
        public IdentityCheckMessage() { }
        /// <summary>
        /// Accepts only text with exactly one colon, an address and a port. ip is 16 bytes with the
        /// address bytes first, for IPv4 the first 4. alea is 32 random bytes from two new Guids,
        /// and alea2 is a new 32-byte array.
        /// </summary>
        public IdentityCheckMessage(string location)
        {
            string[] s = location.Split(new char[] { ':' });
            if (s.Length != 2)
                throw new ArgumentException("Location should be in the form ipaddress:port", "location");

            ip = new byte[16];
            IPAddress addr = IPAddress.Parse(s[0]);
            byte[] tmp = addr.GetAddressBytes();
            Array.Copy(tmp, ip, tmp.Length);
            alea = new byte[2 * 16];
            Array.Copy(Guid.NewGuid().ToByteArray(), 0, alea, 0, 16);
            Array.Copy(Guid.NewGuid().ToByteArray(), 0, alea, 16, 16);
            alea2 = new byte[2 * 16];
        }
        /// <summary>
        /// Builds the reply from the peer's Location and echoes this message's alea. When
        /// ByteArrayHelper.IsEmpty reports this alea2 empty, the reply gets a fresh random alea2;
        /// otherwise this alea2 is passed on.
        /// </summary>
        public IdentityCheckMessage GetResponse(PeerConnectionID id)
        {
            if (ip == null || alea == null)
                throw new Exception("invalid_state");
            IdentityCheckMessage resp = new IdentityCheckMessage(id.Peer.Location);
            resp.alea = alea;
            // alea2 vide ?
            if (ByteArrayHelper.IsEmpty(alea2))
            {
                Array.Copy(Guid.NewGuid().ToByteArray(), 0, resp.alea2, 0, 16);
                Array.Copy(Guid.NewGuid().ToByteArray(), 0, resp.alea2, 16, 16);
            }
            else
            {
                resp.alea2 = alea2;
            }
            return resp;
        }
        /// <summary>
        /// Compares alea while this message's alea2 counts as empty (the first step), otherwise
        /// compares alea2; equality is left to ByteArrayHelper.AreEquals.
        /// </summary>
        public bool Validate(IdentityCheckMessage icm)
        {
            if(ByteArrayHelper.IsEmpty(alea2))
                validated = ByteArrayHelper.AreEquals(alea, icm.alea);
            else
                validated = ByteArrayHelper.AreEquals(alea2, icm.alea2);

            return validated;
        }
        public bool Validated
        { get { return validated; } }

        #region IPeerMessageInternal Membres

        /// <summary>
        /// The id goes at offset+4, ip at offset+5, alea at offset+21 and alea2 at offset+53. The
        /// prefix holds ByteLength, 81, and 85 is returned. All three arrays must be set, so a
        /// default-constructed instance needs Decode first.
        /// </summary>
        public int Encode(byte[] buffer, int offset)
        {
            buffer[offset + 4] = MessageId;
            Buffer.BlockCopy(ip, 0, buffer, offset + 5, 16);
            Buffer.BlockCopy(alea, 0, buffer, offset + 21, 32);
            Buffer.BlockCopy(alea2, 0, buffer, offset + 53, 32);

            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(ByteLength)), 0, buffer, offset, 4);
            return ByteLength + 4;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            // The body is 16 + 32 + 32 = 80 bytes holding ip, alea and alea2 in that order; bytes
            // beyond 80 are ignored.
            if (length < 80)
                throw new InvalidDataException("msg_too_short");

            ip = new byte[16];
            Array.Copy(buffer, offset, ip, 0, 16);
            alea = new byte[32];
            Array.Copy(buffer, offset + 16, alea, 0, 32);
            alea2 = new byte[32];
            Array.Copy(buffer, offset + 16 + 32, alea2, 0, 32);
            validated = true;
        }

        public void Handle(MonoTorrent.Client.PeerConnectionID id)
        {
            throw new NotSupportedException();
        }

        public bool IsFirstStep
        { get { return !ByteArrayHelper.IsEmpty(alea) && ByteArrayHelper.IsEmpty(alea2); } }

        public int ByteLength { get { return 16 + 32 + 32 + 1; } }

        #endregion
    }
}
