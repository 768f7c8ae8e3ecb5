/*
 * Presents a peer connection that carries traffic through RalsaTix.Instance instead of a socket,
 * so the peer code that drives PeerConnectionBase can use it unchanged. Connect and receive finish
 * at once: each invokes its callback with an AsyncRelayResult that reports itself as completed.
 * Only sends actually go out, through RalsaTix. Each Begin call sets the peer's ActiveSend or
 * ActiveReceive flag and stores a byte count, and the matching End call clears that flag and
 * returns the stored count, so Begin must precede End for the same operation.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Com.EltaNex.Relay;

using MonoTorrent.Client;
using MonoTorrent.Common;

namespace MonoTorrent.Client.Encryption
{
    class RelayConnection : PeerConnectionBase
    {
        //********************************
        // Variables
        //********************************
        private readonly Guid m_pid;
        /// <summary>
        /// Byte count that EndSend reports; BeginSend sets it, and it is zeroed when a send is
        /// refused or a result is not completed.
        /// </summary>
        private int m_sendL = 0;
        /// <summary>
        /// Count asked for by the last BeginReceive, which EndReceive returns unchanged; nothing is
        /// written into the receive buffer here.
        /// </summary>
        private int m_rcvL = 0;
        private bool m_connecting = true;

        /// <summary>
        /// Four bytes of a random non-negative int, chosen once per instance and served as
        /// AddressBytes, since there is no socket endpoint to report.
        /// </summary>
        private readonly byte[] addressBytes = BitConverter.GetBytes(new Random().Next(Int32.MaxValue));


        //********************************
        // Public Functions
        //********************************
        public RelayConnection(Guid pid, int bitfieldLength, IEncryptor encryptor) : base(bitfieldLength, encryptor)
        {
            m_pid = pid;
        }


        internal override void StartEncryption()
        { }
        internal override void StartEncryption(byte[] initialBuffer, int offset, int count)
        { }
        internal override void BeginConnect(AsyncCallback peerEndCreateConnection, PeerConnectionID id)
        {
            // Completes the connect immediately on a pool thread; EndConnect has nothing left to
            // finish.
            if (peerEndCreateConnection != null)
                peerEndCreateConnection.BeginInvoke(new AsyncRelayResult(id), null, null);
        }
        internal override void BeginReceive(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            errorCode = SocketError.Success;

            try
            {
                id.Peer.ActiveReceive = true;
                m_rcvL = count;
                if (asyncCallback != null)
                    asyncCallback.BeginInvoke(new AsyncRelayResult(id), null, null);
            }
            catch
            {
                // Clears the flag before rethrowing, so a failed start does not leave the peer
                // marked as receiving.
                id.Peer.ActiveReceive = false;
                throw;
            }
        }
        internal override void BeginSend(byte[] buffer, int offset, int count, SocketFlags socketFlags, AsyncCallback asyncCallback, PeerConnectionID id, out SocketError errorCode)
        {
            errorCode = SocketError.Success;
            id.Peer.ActiveSend = true;

            try
            {
                // Sends the connection's BytesToSend bytes from index 0 to m_pid, handing the
                // callback to RalsaTix; a true return means the send was accepted.
                if (RalsaTix.Instance.BeginSendTo(buffer, 0, id.Peer.Connection.BytesToSend, m_pid, asyncCallback, id))
                    m_sendL = count;
                else
                {
                    // On refusal the callback is still invoked, so EndSend runs, clears ActiveSend
                    // and reports zero bytes.
                    errorCode = SocketError.NoData;
                    m_sendL = 0;
                    if (asyncCallback != null)
                        asyncCallback.BeginInvoke(new AsyncRelayResult(id), null, null);
                }
            }
            catch
            {
                id.Peer.ActiveSend = false;
                throw;
            }
        }
        internal override void EndConnect(IAsyncResult result)
        { }
        internal override int EndSend(IAsyncResult result, out SocketError errorCode)
        {
            PeerConnectionID id = null;

            try
            {
                id = (PeerConnectionID)result.AsyncState;
                // AsyncRelayResult always reports completed, but any result whose IsCompleted is
                // false counts as a reset with zero bytes sent.
                if (result.IsCompleted)
                    errorCode = SocketError.Success;
                else
                {
                    errorCode = SocketError.NetworkReset;
                    m_sendL = 0;
                }
                return m_sendL;
            }
            finally
            {
                // id stays null if the cast throws, so the flag is cleared only when the state
                // could be read.
                if (id != null)
                    id.Peer.ActiveSend = false;
            }
        }
        internal override int EndReceive(IAsyncResult result, out SocketError errorCode)
        {
            PeerConnectionID id = (PeerConnectionID)result.AsyncState;

            id.Peer.ActiveReceive = false;
            errorCode = SocketError.Success;
            return m_rcvL;
        }

        public override void Dispose()
        { }


        //********************************
        // Property Functions
        //********************************
        public override byte[] AddressBytes
        {
            get { return addressBytes; }
        }

        public bool Connecting
        {
            get { return m_connecting; }
            set { m_connecting = value; }
        }


        //********************************
        // Public Types
        //********************************
        public struct AsyncRelayResult : IAsyncResult
        {
            //********************************
            // Variables
            //********************************
            readonly object asyncState;


            //********************************
            // Public Functions
            //********************************
            public AsyncRelayResult(object state)
            {
                asyncState = state;
            }


            //********************************
            // Property Functions
            //********************************
            public bool IsCompleted
            {
                // The operation is already finished by the time this result exists, so it reports
                // completed and synchronous, with no wait handle.
                get { return true; }
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get { return null; }
            }

            public object AsyncState
            {
                get { return this.asyncState; }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }
        }
    }
}
