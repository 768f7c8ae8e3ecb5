/*
 * Exposes the global PeerMonitor's peer and group status checks and WAN registration to remote
 * clients, calling Assert before each forwarded call.
 */
using System;
using ZalreTix.Common.Network;
using ZalreTix.Remote.Server;
using ZalreTix.Server.State;
using System.Collections;
using System.Collections.Generic;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Global = Com.EltaNex.Common.Global;

namespace ZalreTix.Server
{
	internal class XPeerMonitor : XBaseService, IXPeerMonitor
	{
		#region .Ctor

		public XPeerMonitor(IServerStateContext context) : base(context)
		{
		}

		#endregion

		#region IXPeerMonitor

		public bool IsKnownGroup(Guid groupId)
		{
			Assert();
			return Global.PeerMonitor.KnowGroup(groupId);
		}

		public bool IsKnownPeer(Guid peerId)
		{
			Assert();
			return Global.PeerMonitor.IsKnown(peerId);
		}

		public IList<Dictionary<string, string>> SearchPeerOnWAN(string request)
		{
			Assert();
			return Global.PeerMonitor.SearchPeerOnWAN(request);
		}

		public bool IsConnected(Guid pid, NetworkType nt)
		{
			Assert();
			// The remote NetworkType is cast numerically to the global enum, so both must keep
			// matching underlying values.
			return Global.PeerMonitor.IsConnected(pid, (Com.EltaNex.Common.Global.NetworkType)nt);
		}

		public bool IsAvailableOn(Guid pid, NetworkType nt)
		{
			Assert();
			// Relay asks whether the peer can be relayed, while Wan and Lan map to a connection
			// check on that network. Any other value returns false.
			switch (nt)
			{
				case NetworkType.Relay:
					return Global.PeerMonitor.IsPeerRelayable(pid);
				case NetworkType.Wan:
					return Global.PeerMonitor.IsConnected(pid, Com.EltaNex.Common.Global.NetworkType.Wan);
				case NetworkType.Lan:
					return Global.PeerMonitor.IsConnected(pid, Com.EltaNex.Common.Global.NetworkType.Lan);
			}

			return false;
		}

		public bool IsPeerDirectlyConnected(Guid pid)
		{
			Assert();
			return Global.PeerMonitor.IsPeerDirectlyConnected(pid);
		}

		public bool? IsRegisterOnWeb(Guid id)
		{
			Assert();
			return Global.PeerMonitor.IsRegisterOnWeb(id);
		}

		public string LastErrorMessage
		{
			get
			{
				// Returns an empty string instead of null when the monitor has no recorded error.
				if (Global.PeerMonitor.LastError != null)
					return Global.PeerMonitor.LastError.Message;
				return String.Empty;
			}
		}

		public bool RegisterOnWan(string publicKey, string name, string email, string description)
		{
			Assert();
			// PeerMonitor takes the public key as the last argument, after name, email and
			// description.
			return Global.PeerMonitor.RegisterOnWAN(name, email, description, publicKey);
		}

		public void UnRegisterOnWan(string publicKey)
		{
			Assert();
			Global.PeerMonitor.UnregisterOnWAN(publicKey);
		}

		#endregion
	}
}
