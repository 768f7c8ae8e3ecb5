/*
 * Event data carrying an IPMPeer and an optional PMAddItemStyle, both fixed at construction. The
 * one-argument constructor leaves the style null.
 */
using System;

namespace ZalreTix.Client.PM
{
	public class PMPeerArgs : EventArgs
	{
		readonly IPMPeer peer;
		readonly PMAddItemStyle style;
		public PMAddItemStyle Style
		{
			get { return style; }
		}

		public PMPeerArgs(IPMPeer peer, PMAddItemStyle style)
		{
			this.peer = peer;
			this.style = style;
		}

		public PMPeerArgs(IPMPeer peer) : this(peer, null)
		{
		}

		public IPMPeer Peer
		{
			get { return peer; }
		}
	}
}
