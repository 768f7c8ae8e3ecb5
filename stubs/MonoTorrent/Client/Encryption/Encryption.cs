// Stand-in for MonoTorrent.Client.Encryption (a private MonoTorrent fork no registry serves): the
// encryptor a link starts with. This stand-in carries the stream in plain text, which the callers'
// level (PlainTextAllowed) permits; a level that demands encryption is refused with the encryption
// error event. Starting sends the initial data (the caller's handshake) and then reports ready; the
// dialling side's encryptor (PeerAEncryption) first sends its 20-byte key (SKEY), which the listener
// checks against the keys it expects.
using System;
using System.Net.Sockets;

namespace MonoTorrent.Client.Encryption
{
    public enum EncryptionType { None = 0, PlainTextAllowed = 1, RC4Header = 2, RC4Full = 3 }

    public delegate void EncryptorReadyHandler(PeerConnectionID id);
    public delegate void EncryptorIOErrorHandler(PeerConnectionID id);
    public delegate void EncryptorEncryptionErrorHandler(PeerConnectionID id);

    public interface IEncryptor
    {
        event EncryptorReadyHandler onEncryptorReady;
        event EncryptorIOErrorHandler onEncryptorIOError;
        event EncryptorEncryptionErrorHandler onEncryptorEncryptionError;

        void SetPeerConnectionID(PeerConnectionID id);
        void AddInitialData(byte[] buffer, int offset, int count);
        /// <summary>Negotiates on <paramref name="connection"/>, sends the initial data, then raises one event.</summary>
        void Start(PeerConnectionBase connection);
        bool IsReady { get; }
    }

    public class NoEncryption : IEncryptor
    {
        public event EncryptorReadyHandler onEncryptorReady;
        public event EncryptorIOErrorHandler onEncryptorIOError;
        public event EncryptorEncryptionErrorHandler onEncryptorEncryptionError;

        private PeerConnectionID id;
        private PeerConnectionBase connection;
        private byte[] initial = new byte[0];
        private int sent;
        private bool ready;

        public bool IsReady { get { return ready; } }

        public void SetPeerConnectionID(PeerConnectionID id) { this.id = id; }

        public void AddInitialData(byte[] buffer, int offset, int count)
        {
            byte[] b = new byte[initial.Length + count];
            Buffer.BlockCopy(initial, 0, b, 0, initial.Length);
            Buffer.BlockCopy(buffer, offset, b, initial.Length, count);
            initial = b;
        }

        /// <summary>Whether this encryptor may carry the stream in plain text.</summary>
        protected virtual bool PlainTextAllowed { get { return true; } }

        /// <summary>Bytes sent before the initial data (none here).</summary>
        protected virtual byte[] Preamble { get { return new byte[0]; } }

        public void Start(PeerConnectionBase connection)
        {
            this.connection = connection;
            if (!PlainTextAllowed)
            {
                if (onEncryptorEncryptionError != null) onEncryptorEncryptionError(id);
                return;
            }
            byte[] pre = Preamble;
            byte[] b = new byte[pre.Length + initial.Length];
            Buffer.BlockCopy(pre, 0, b, 0, pre.Length);
            Buffer.BlockCopy(initial, 0, b, pre.Length, initial.Length);
            initial = b;
            sent = 0;
            SendInitial();
        }

        private void SendInitial()
        {
            try
            {
                if (sent >= initial.Length)
                {
                    initial = new byte[0];
                    ready = true;
                    if (onEncryptorReady != null) onEncryptorReady(id);
                    return;
                }
                SocketError error;
                connection.BeginSend(initial, sent, initial.Length - sent, SocketFlags.None, InitialSent, id, out error);
            }
            catch (Exception)
            {
                if (onEncryptorIOError != null) onEncryptorIOError(id);
            }
        }

        private void InitialSent(IAsyncResult result)
        {
            int n;
            SocketError error;
            try
            {
                n = connection.EndSend(result, out error);
            }
            catch (Exception)
            {
                n = 0;
                error = SocketError.SocketError;
            }
            if (n <= 0 || error != SocketError.Success)
            {
                if (onEncryptorIOError != null) onEncryptorIOError(id);
                return;
            }
            sent += n;
            SendInitial();
        }
    }

    /// <summary>The dialling side's encryptor, keyed with an info hash (SKEY) and a minimum level.</summary>
    public class PeerAEncryption : NoEncryption
    {
        private readonly byte[] skey;
        private readonly EncryptionType minLevel;

        public PeerAEncryption(byte[] infoHash, EncryptionType minLevel)
        {
            skey = infoHash;
            this.minLevel = minLevel;
        }

        public byte[] SKey { get { return skey; } }

        protected override byte[] Preamble
        {
            get
            {
                byte[] k = new byte[ClientEngine.SKeyLength];
                if (skey != null) Buffer.BlockCopy(skey, 0, k, 0, Math.Min(k.Length, skey.Length));
                return k;
            }
        }

        protected override bool PlainTextAllowed
        {
            get { return minLevel == EncryptionType.None || minLevel == EncryptionType.PlainTextAllowed; }
        }
    }
}
