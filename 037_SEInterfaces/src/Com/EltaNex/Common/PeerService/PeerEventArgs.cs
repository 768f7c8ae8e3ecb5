/*
 * Event data reporting a peer operation. It holds the peer, an optional exception, an optional
 * tag, and whether the peer is local.
 */
using System;

namespace Com.EltaNex.Common.PeerService
{
    public class PeerEventArgs : EventArgs
    {
        private readonly IPeer m_peer = null;
        private readonly Exception m_exception = null;
        private readonly object tag = null;
        private readonly bool m_local = false;

        public object Tag { get { return tag; } }

        /// <summary>
        /// Leaves Local false.
        /// </summary>
        public PeerEventArgs(IPeer peer, Exception ex, object tag)
        {
            m_peer = peer;
            m_exception = ex;
            this.tag = tag;
        }

        /// <summary>
        /// Leaves Local false and Tag null.
        /// </summary>
        public PeerEventArgs(IPeer peer, Exception ex)
        {
            m_peer = peer;
            m_exception = ex;
        }

        /// <summary>
        /// Sets Local. Tag stays null.
        /// </summary>
        public PeerEventArgs(IPeer peer, bool local, Exception ex)
        {
            m_local = local;
            m_peer = peer;
            m_exception = ex;
        }

        public bool Local
        {
            get { return m_local; }
        }

        public IPeer Peer
        {
            get { return m_peer; }
        }

        public Exception Exception
        {
            get { return m_exception; }
        }
    }
}
