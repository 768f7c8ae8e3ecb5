// Stand-in for MonoTorrent.Common (a private MonoTorrent fork no registry serves): the torrent
// description, the piece bitfield, the peer-id wrapper, the exception and the log the callers use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace MonoTorrent.Common
{
    public class TorrentException : Exception
    {
        public TorrentException(string message) : base(message) { }
    }

    /// <summary>The client name and version a peer announced in its handshake.</summary>
    public class PeerID
    {
        private readonly string peerId;

        public PeerID(string peerId) { this.peerId = peerId ?? string.Empty; }

        public string Name { get { return peerId; } }
        public override string ToString() { return peerId; }
    }

    /// <summary>One piece a bit, as sent in the bitfield message (high bit first).</summary>
    public class BitField
    {
        private readonly bool[] bits;

        public BitField(int length) { bits = new bool[length]; }

        public int Length { get { return bits.Length; } }

        public bool this[int index]
        {
            get { return bits[index]; }
            set { lock (bits) bits[index] = value; }
        }

        public int TrueCount
        {
            get { int n = 0; foreach (bool b in bits) if (b) n++; return n; }
        }

        public bool AllTrue { get { return TrueCount == bits.Length; } }

        public double PercentComplete
        {
            get { return bits.Length == 0 ? 100.0 : TrueCount * 100.0 / bits.Length; }
        }

        public int LengthInBytes { get { return (bits.Length + 7) / 8; } }

        public void SetAll(bool value) { lock (bits) for (int i = 0; i < bits.Length; i++) bits[i] = value; }

        /// <summary>The first piece set here and not in <paramref name="mine"/>, or -1.</summary>
        public int FirstMissingFrom(BitField mine)
        {
            for (int i = 0; i < bits.Length && i < mine.Length; i++)
                if (bits[i] && !mine[i]) return i;
            return -1;
        }

        public int ToByteArray(byte[] buffer, int offset)
        {
            Array.Clear(buffer, offset, LengthInBytes);
            for (int i = 0; i < bits.Length; i++)
                if (bits[i]) buffer[offset + i / 8] |= (byte)(0x80 >> (i % 8));
            return LengthInBytes;
        }

        public void FromArray(byte[] buffer, int offset, int length)
        {
            for (int i = 0; i < bits.Length && i / 8 < length; i++)
                bits[i] = (buffer[offset + i / 8] & (0x80 >> (i % 8))) != 0;
        }
    }

    /// <summary>
    /// A torrent of one file: its name, size, piece length, the SHA-1 of every piece and the info hash
    /// peers name it by in the handshake.
    /// </summary>
    public class Torrent
    {
        protected string name = string.Empty;
        protected long size;
        protected int pieceLength;
        protected byte[] infoHash = new byte[20];
        protected byte[][] pieceHashes = new byte[0][];

        public string Name { get { return name; } }
        public long Size { get { return size; } }
        public int PieceLength { get { return pieceLength; } }
        public byte[] InfoHash { get { return infoHash; } }

        public int PieceCount
        {
            get { return pieceLength <= 0 ? 0 : (int)((size + pieceLength - 1) / pieceLength); }
        }

        /// <summary>Whether the SHA-1 of every piece is known (a torrent made from an announce has none until a holder sends them).</summary>
        public bool HasPieceHashes { get { return PieceCount > 0 && pieceHashes.Length == PieceCount; } }

        /// <summary>The piece hashes, 20 bytes each, concatenated.</summary>
        public byte[] GetPieceHashes()
        {
            byte[] b = new byte[pieceHashes.Length * 20];
            for (int i = 0; i < pieceHashes.Length; i++) Buffer.BlockCopy(pieceHashes[i], 0, b, i * 20, 20);
            return b;
        }

        /// <summary>Takes the hashes a holder sent, if this torrent has none and the count fits.</summary>
        public bool AdoptPieceHashes(byte[] hashes)
        {
            lock (this)
            {
                if (HasPieceHashes || hashes == null || hashes.Length != PieceCount * 20) return false;
                SetPieces(size, pieceLength, hashes);
                return true;
            }
        }

        /// <summary>The SHA-1 of every piece of <paramref name="path"/>.</summary>
        public void ComputePieceHashes(string path)
        {
            byte[] hashes = new byte[PieceCount * 20];
            using (SHA1 sha = SHA1.Create())
            using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
            {
                byte[] b = new byte[pieceLength];
                for (int i = 0; i < PieceCount; i++)
                {
                    int n = PieceSize(i), read = 0, r;
                    while (read < n && (r = fs.Read(b, read, n - read)) > 0) read += r;
                    Buffer.BlockCopy(sha.ComputeHash(b, 0, n), 0, hashes, i * 20, 20);
                }
            }
            lock (this) SetPieces(size, pieceLength, hashes);
        }

        public int PieceSize(int index)
        {
            return (int)Math.Min(pieceLength, size - (long)index * pieceLength);
        }

        public bool IsValidPiece(int index, byte[] data, int offset, int count)
        {
            if (index < 0 || index >= pieceHashes.Length) return false;
            using (SHA1 sha = SHA1.Create())
            {
                byte[] h = sha.ComputeHash(data, offset, count);
                for (int i = 0; i < h.Length; i++)
                    if (h[i] != pieceHashes[index][i]) return false;
                return true;
            }
        }

        /// <summary>Sets size, piece length and the piece hashes (20 bytes each, concatenated).</summary>
        protected void SetPieces(long size, int pieceLength, byte[] hashes)
        {
            this.size = size;
            this.pieceLength = pieceLength;
            int n = hashes == null ? 0 : hashes.Length / 20;
            pieceHashes = new byte[n][];
            for (int i = 0; i < n; i++)
            {
                pieceHashes[i] = new byte[20];
                Buffer.BlockCopy(hashes, i * 20, pieceHashes[i], 0, 20);
            }
        }

        public override string ToString() { return name; }
    }
}
