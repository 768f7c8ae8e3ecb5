// Stand-in for MonoTorrent.Client.PeerMessages (a private MonoTorrent fork no registry serves): the
// 68-byte handshake and the length-prefixed peer-wire messages (4-byte big-endian length, 1-byte id,
// body) the engine exchanges to move pieces.
using System;
using System.Net;
using System.Text;
using MonoTorrent.Common;

namespace MonoTorrent.Client.PeerMessages
{
    public interface IPeerMessage
    {
        /// <summary>Writes the whole message (length prefix included); returns the bytes written.</summary>
        int Encode(byte[] buffer, int offset);
        /// <summary>Length on the wire, length prefix included.</summary>
        int ByteLength { get; }
    }

    public interface IPeerMessageInternal : IPeerMessage
    {
        /// <summary>Reads the body: <paramref name="offset"/> is the first byte after the message id.</summary>
        void Decode(byte[] buffer, int offset, int length);
        void Handle(PeerConnectionID id);
    }

    /// <summary>pstrlen, pstr, 8 reserved bytes, 20-byte info hash, 20-byte peer id.</summary>
    public class HandshakeMessage : IPeerMessageInternal
    {
        public const string BitTorrentProtocol = "BitTorrent protocol";

        private string protocolString = BitTorrentProtocol;
        private byte[] infoHash = new byte[20];
        private string peerId = string.Empty;

        public HandshakeMessage() { }

        public HandshakeMessage(byte[] infoHash, string peerId, string protocolString)
        {
            this.infoHash = infoHash;
            this.peerId = peerId;
            this.protocolString = protocolString;
        }

        public string ProtocolString { get { return protocolString; } }
        public byte[] InfoHash { get { return infoHash; } }
        public string PeerId { get { return peerId; } }

        public int ByteLength { get { return 1 + Encoding.ASCII.GetByteCount(protocolString) + 8 + 20 + 20; } }

        public int Encode(byte[] buffer, int offset)
        {
            int i = offset;
            byte[] pstr = Encoding.ASCII.GetBytes(protocolString);
            buffer[i++] = (byte)pstr.Length;
            Buffer.BlockCopy(pstr, 0, buffer, i, pstr.Length); i += pstr.Length;
            Array.Clear(buffer, i, 8); i += 8;
            Buffer.BlockCopy(infoHash, 0, buffer, i, 20); i += 20;
            byte[] id = new byte[20];
            byte[] pid = Encoding.ASCII.GetBytes(peerId);
            Buffer.BlockCopy(pid, 0, id, 0, Math.Min(20, pid.Length));
            Buffer.BlockCopy(id, 0, buffer, i, 20); i += 20;
            return i - offset;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            int plen = buffer[offset];
            if (length < 1 + plen + 48)
                throw new TorrentException("Handshake too short");
            protocolString = Encoding.ASCII.GetString(buffer, offset + 1, plen);
            infoHash = new byte[20];
            Buffer.BlockCopy(buffer, offset + 1 + plen + 8, infoHash, 0, 20);
            peerId = Encoding.ASCII.GetString(buffer, offset + 1 + plen + 28, 20);
        }

        public void Handle(PeerConnectionID id) { throw new NotSupportedException(); }
    }

    /// <summary>Common frame of the engine's messages: length, id, body.</summary>
    public abstract class WireMessage : IPeerMessageInternal
    {
        protected abstract byte Id { get; }
        protected abstract int BodyLength { get; }
        protected abstract void EncodeBody(byte[] buffer, int offset);
        public abstract void Decode(byte[] buffer, int offset, int length);

        public int ByteLength { get { return 5 + BodyLength; } }

        public int Encode(byte[] buffer, int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(1 + BodyLength)), 0, buffer, offset, 4);
            buffer[offset + 4] = Id;
            EncodeBody(buffer, offset + 5);
            return ByteLength;
        }

        /// <summary>Handled by the engine's piece exchange (ConnectionManager).</summary>
        public void Handle(PeerConnectionID id) { ClientEngine.ConnectionManager.HandleWireMessage(id, this); }

        protected static void WriteInt(byte[] b, int o, int v)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(v)), 0, b, o, 4);
        }

        protected static int ReadInt(byte[] b, int o)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, o));
        }

        /// <summary>The message a received body stands for (<paramref name="offset"/> at the id byte).</summary>
        public static IPeerMessageInternal Decode(byte[] buffer, int offset, int length, int pieceCount)
        {
            WireMessage m;
            switch (buffer[offset])
            {
                case HaveMessage.MessageId: m = new HaveMessage(); break;
                case BitfieldMessage.MessageId: m = new BitfieldMessage(new BitField(pieceCount)); break;
                case RequestMessage.MessageId: m = new RequestMessage(); break;
                case PieceMessage.MessageId: m = new PieceMessage(); break;
                case PieceHashesMessage.MessageId: m = new PieceHashesMessage(); break;
                default: throw new MonoTorrent.Client.Messages.MessageException("Unknown message id " + buffer[offset]);
            }
            m.Decode(buffer, offset + 1, length - 1);
            return m;
        }
    }

    public class HaveMessage : WireMessage
    {
        public const byte MessageId = 4;
        public int PieceIndex;

        public HaveMessage() { }
        public HaveMessage(int pieceIndex) { PieceIndex = pieceIndex; }

        protected override byte Id { get { return MessageId; } }
        protected override int BodyLength { get { return 4; } }
        protected override void EncodeBody(byte[] buffer, int offset) { WriteInt(buffer, offset, PieceIndex); }
        public override void Decode(byte[] buffer, int offset, int length) { PieceIndex = ReadInt(buffer, offset); }
    }

    public class BitfieldMessage : WireMessage
    {
        public const byte MessageId = 5;
        private readonly BitField bitField;

        public BitfieldMessage(BitField bitField) { this.bitField = bitField; }

        public BitField BitField { get { return bitField; } }

        protected override byte Id { get { return MessageId; } }
        protected override int BodyLength { get { return bitField.LengthInBytes; } }
        protected override void EncodeBody(byte[] buffer, int offset) { bitField.ToByteArray(buffer, offset); }
        public override void Decode(byte[] buffer, int offset, int length) { bitField.FromArray(buffer, offset, length); }
    }

    public class RequestMessage : WireMessage
    {
        public const byte MessageId = 6;
        public int PieceIndex, StartOffset, RequestLength;

        public RequestMessage() { }
        public RequestMessage(int pieceIndex, int startOffset, int requestLength)
        {
            PieceIndex = pieceIndex; StartOffset = startOffset; RequestLength = requestLength;
        }

        protected override byte Id { get { return MessageId; } }
        protected override int BodyLength { get { return 12; } }

        protected override void EncodeBody(byte[] buffer, int offset)
        {
            WriteInt(buffer, offset, PieceIndex); WriteInt(buffer, offset + 4, StartOffset); WriteInt(buffer, offset + 8, RequestLength);
        }

        public override void Decode(byte[] buffer, int offset, int length)
        {
            PieceIndex = ReadInt(buffer, offset); StartOffset = ReadInt(buffer, offset + 4); RequestLength = ReadInt(buffer, offset + 8);
        }
    }

    public class PieceMessage : WireMessage
    {
        public const byte MessageId = 7;
        public int PieceIndex, StartOffset;
        public byte[] Data = new byte[0];

        public PieceMessage() { }
        public PieceMessage(int pieceIndex, int startOffset, byte[] data)
        {
            PieceIndex = pieceIndex; StartOffset = startOffset; Data = data;
        }

        protected override byte Id { get { return MessageId; } }
        protected override int BodyLength { get { return 8 + Data.Length; } }

        protected override void EncodeBody(byte[] buffer, int offset)
        {
            WriteInt(buffer, offset, PieceIndex); WriteInt(buffer, offset + 4, StartOffset);
            Buffer.BlockCopy(Data, 0, buffer, offset + 8, Data.Length);
        }

        public override void Decode(byte[] buffer, int offset, int length)
        {
            PieceIndex = ReadInt(buffer, offset); StartOffset = ReadInt(buffer, offset + 4);
            Data = new byte[length - 8];
            Buffer.BlockCopy(buffer, offset + 8, Data, 0, Data.Length);
        }
    }
}

namespace MonoTorrent.Client.PeerMessages
{
    /// <summary>
    /// The SHA-1 of every piece, sent by a holder before its bitfield: a torrent announced between
    /// peers carries only size and piece length, so a downloader learns the hashes from the holders.
    /// </summary>
    public class PieceHashesMessage : WireMessage
    {
        public const byte MessageId = 20;
        public byte[] Hashes = new byte[0];

        public PieceHashesMessage() { }
        public PieceHashesMessage(byte[] hashes) { Hashes = hashes; }

        protected override byte Id { get { return MessageId; } }
        protected override int BodyLength { get { return Hashes.Length; } }
        protected override void EncodeBody(byte[] buffer, int offset) { Buffer.BlockCopy(Hashes, 0, buffer, offset, Hashes.Length); }

        public override void Decode(byte[] buffer, int offset, int length)
        {
            Hashes = new byte[length];
            Buffer.BlockCopy(buffer, offset, Hashes, 0, length);
        }
    }
}

namespace MonoTorrent.Client.Messages
{
    /// <summary>A peer-wire message that cannot be read.</summary>
    public class MessageException : TorrentException
    {
        public MessageException(string message) : base(message) { }
    }
}
