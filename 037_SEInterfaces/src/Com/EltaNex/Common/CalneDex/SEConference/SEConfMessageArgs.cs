/*
 * Event data for a conference message: the target peer, the conference, the peer list and the
 * message. The values are stored as passed and exposed read-only.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex.SEConference
{
    public class SEConfMessageArgs : EventArgs
    {
        private System.Guid toPeer;
        private System.Guid conferenceId;
        private SEConfMessage message;
        /// <summary>
        /// Holds the list reference given to the constructor. Later changes made by the caller to
        /// that list are visible through Peers.
        /// </summary>
        private List<IPeer> peers;

        public SEConfMessage Message
        {
            get { return message; }
        }

        public List<IPeer> Peers
        {
            get { return peers; }
        }

        public System.Guid ToPeer
        {
            get { return toPeer; }
        }

        public System.Guid ConferenceId
        {
            get { return conferenceId; }
        }

        public SEConfMessageArgs(System.Guid toPeer, System.Guid conferenceId, List<IPeer> peers, SEConfMessage message)
        {
            this.toPeer = toPeer;
            this.conferenceId = conferenceId;
            this.message = message;
            this.peers = peers;
        }

    }
}
