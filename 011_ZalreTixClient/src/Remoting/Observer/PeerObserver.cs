/*
 * Receives peer-related server events through HandleEvent, updates the shared cache with the
 * affected peer or the discovered peers, raises a matching .NET event for subscribers and, for
 * some types, shows a user notification. Subscribers attach through Subcribe2Event, which maps an
 * EventType to one of the public events; several names differ, so PeerModified feeds
 * PeerDataChanged and PeerOnlineStatusChanged feeds PeerStateChanged. For acceptation requests,
 * the peer's characteristic flags can answer the request at once through the root peer service
 * instead of passing it to subscribers. HandleEvent and both subscription methods throw
 * NotSupportedException for any type outside SupportedEventTypes.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Client.PM;
using System.Diagnostics;
using ZalreTix.Client.UIAdapters;

namespace ZalreTix.Client.Remoting.Observer
{
	public class PeerObserver : IObserver
	{
		/// <summary>
		/// Receives the peer carried by created, accept-remote, deleted, modified and online-status
		/// events, and the peer list of discovery events; set once in the constructor.
		/// </summary>
		readonly ICacheManager cm;
		/// <summary>
		/// May be null: every Notify call is guarded by a null check, so a null notifier only
		/// suppresses user messages.
		/// </summary>
		readonly INotifier notifier;

		/// <summary>
		/// The twelve types HandleEvent has a case for; any other type reaches its default branch
		/// and throws.
		/// </summary>
		private readonly EventType[] events = 
		{
			EventType.PeerModified,
			EventType.PeerOnlineStatusChanged,
			EventType.PeerDataChanged,
			EventType.PeerConfMessageReceived,
			EventType.PeerMessageReceived,
			EventType.PeerMessageDeleted,
			EventType.PeerMessageSent,
			EventType.PeerDeleted,
			EventType.PeerDiscovered,
			EventType.PeerAcceptRemote,
			EventType.PeerAcceptationRequest,
			EventType.PeerCreatedOrModified,
		};

		public PeerObserver(ICacheManager cacheManager, INotifier notifier)
		{
			this.cm = cacheManager;
			this.notifier = notifier;
		}

		public event EventHandler PeerAcceptationRequest;
		public event EventHandler PeerCreatedOrModified;
		public event EventHandler PeerDiscovered;
		public event EventHandler PeerAcceptRemote;
		/// <summary>
		/// Raised for EventType.PeerModified; EventType.PeerDataChanged raises no event at all and
		/// only notifies.
		/// </summary>
		public event EventHandler PeerDataChanged;
		/// <summary>
		/// Raised for EventType.PeerOnlineStatusChanged, not for a type of the same name.
		/// </summary>
		public event EventHandler PeerStateChanged;
		public event EventHandler PeerMessageReceived;
		public event EventHandler PeerConfMessageReceived;
		public event EventHandler PeerDeleted;
		public event EventHandler PeerMessageDeleted;
		public event EventHandler PeerMessageSent;

		void OnPeerDiscovered(EventArgs args)
		{
			#region PeerDiscovered
			// Null args are dropped here and in the other null-guarded raisers, so those
			// subscribers never receive a null EventArgs.
			if (args != null)
				if (this.PeerDiscovered != null)
					this.PeerDiscovered(this, args);
			#endregion
		}

		void OnPeerDataChanged(EventArgs args)
		{
			#region PeerDataChanged
			if (args != null)
				if (PeerDataChanged != null)
					PeerDataChanged(this, args);
			#endregion
		}

		void OnPeerDeleted(EventArgs args)
		{
			#region PeerDeleted
			if (args != null)
				if (PeerDeleted != null)
					PeerDeleted(this, args);
			#endregion
		}

		void OnPeerStateChanged(EventArgs args)
		{
			#region PeerStateChanged
			if (args != null)
				if (this.PeerStateChanged != null)
					PeerStateChanged(this, args);
			#endregion
		}

		void OnPeerMessageReceived(EventArgs args)
		{
			#region OnPeerMessageReceived
			// Args of any other type are dropped silently; PeerMessageSent and PeerMessageDeleted
			// apply the same PeerMessageReceivedArgs check.
			if (args is PeerMessageReceivedArgs)
				if (PeerMessageReceived != null)
					PeerMessageReceived(this, args);
			#endregion
		}

		void OnPeerConfMessageReceived(EventArgs args)
		{
			#region OnPeerConfMessageReceived
			if (args is XConfMessageArgs)
				if (PeerConfMessageReceived != null)
					PeerConfMessageReceived(this, args);
			#endregion
		}

		void OnPeerAcceptationRequest(EventArgs args)
		{
			#region OnPeerAcceptationRequest
			// Null when args is not an XPeerEventArgs; the flag checks are then skipped and the
			// request still reaches subscribers.
			var e = args as XPeerEventArgs;
			try
			{
				if (e != null)
				{
					// A peer flagged RegisterEvritra is accepted automatically and subscribers
					// never see the request; this check runs before the refusal check, so a peer
					// carrying both flags is accepted.
					if ((e.Peer.Characteristics & (XPeerCharacteristics.RegisterEvritra)) 
						== XPeerCharacteristics.RegisterEvritra)
					{
						PMZalreTix.Root.PeerService.SendAcceptationResponse(e.Peer.Id, true, true);
						return;
					}
					// The masked comparison requires every bit of the flag to be set; a matching
					// peer gets a response with the first flag false and the request is not passed
					// on.
					if ((e.Peer.Characteristics & (XPeerCharacteristics.RefusedRegisteryRemote))
						== XPeerCharacteristics.RefusedRegisteryRemote)
					{
						PMZalreTix.Root.PeerService.SendAcceptationResponse(e.Peer.Id, false, true);
						return;
					}
				}
			}
			catch (System.Exception ex)
			{
				// An exception while reading the flags or sending the response is only traced;
				// control then falls through and raises the event as if no flag applied.
				Trace.WriteLine(ex.ToString());
			}
			// Reached when neither flag is set, when e is null or after a traced exception; args
			// is forwarded unchecked, even if null.
			if (this.PeerAcceptationRequest != null)
				PeerAcceptationRequest(this, args);
			#endregion
		}

		void OnPeerMessageSent(EventArgs args)
		{
			#region OnPeerMessageSent
			if (args is PeerMessageReceivedArgs)
				if (this.PeerMessageSent != null)
					PeerMessageSent(this, args);
			#endregion
		}

		void OnPeerMessageDeleted(EventArgs args)
		{
			#region OnPeerMessageDeleted
			if (args is PeerMessageReceivedArgs)
				if (PeerMessageDeleted != null)
					PeerMessageDeleted(this, args);
			#endregion
		}

		public IList<EventType> SupportedEventTypes
		{
			// Returns the array itself; as an IList its size is fixed, but element writes change
			// the types this observer reports.
			get { return events; }
		}

		public void HandleEvent(EventType eventType, EventArgs args)
		{
			// Null when args is not an XPeerEventArgs; most peer-based cases then skip their work.
			XPeerEventArgs e = args as XPeerEventArgs;
			#region HandleEvent
			switch (eventType)
			{
				#region XPeerCreationOrbitaryModification
				case EventType.PeerCreatedOrModified:
					{
						// The cache is updated before the event is raised; the accept-remote,
						// delete, modify and online-status cases keep the same order.
						if (e != null)
						{
							// 增量处理此会话的cache
							cm.Update(e.Peer);

							// fire event
							OnPeerCreatedOrModified(args);
						}
						break;
					}
				#endregion

				#region UserAcceptationRequest
				case EventType.PeerAcceptationRequest:
				{
					// faire event with 'args'
					OnPeerAcceptationRequest(args);

					// show message
					if (notifier != null && e != null)
					{
						// Runs even when the request was answered automatically, since the early
						// return in OnPeerAcceptationRequest does not end this case; only
						// TempRequest peers produce the message.
						if ((e.Peer.Characteristics & XPeerCharacteristics.TempRequest) == XPeerCharacteristics.TempRequest)
						{
							notifier.Notify("se_info", "Message.UserAcceptRequest", e.Peer.Name);
						}
					}
					break;
				}
				#endregion

				#region UserAcceptedRemote
				case EventType.PeerAcceptRemote:
				{
					if (e != null)
					{
						// 增量处理此会话的cache
						cm.Update(e.Peer);

						// fire event with 'args'
						OnPeerAcceptRemote(args);
					}
					break;
				}
				#endregion

				#region UserDeleted
				case EventType.PeerDeleted:
				{
					// set as deleted in cacheManager
					if (e != null)
					{
						// 增量处理此会话的cache
						cm.Update(e.Peer);

						// fire event with 'args'
						OnPeerDeleted(args);

						// show message
						if (notifier != null)
						{
							// Checked in order, so RefusedRegisteryRemote wins over
							// RefusedRegistery, and a peer with neither flag is reported as
							// plainly deleted.
							if ((e.Peer.Characteristics & XPeerCharacteristics.RefusedRegisteryRemote)
								== XPeerCharacteristics.RefusedRegisteryRemote)
							{
								notifier.Notify("se_info", "Message.User.RefuseRemote", e.Peer.Name);
							}
							else if ((e.Peer.Characteristics & XPeerCharacteristics.RefusedRegistery)
									  == XPeerCharacteristics.RefusedRegistery)
							{
								notifier.Notify("se_info", "Message.User.Refuse", e.Peer.Name);
							}
							else
							{
								notifier.Notify("se_info", "Message.user_deleted", e.Peer.Name);
							}
						}
					}
					break;
				}
				#endregion

				#region PeerDiscovered
				case EventType.PeerDiscovered:
				{
					// Discovery carries a list of peers in its own args type rather than
					// XPeerEventArgs, so e is not used in this case.
					var discoveredArgs = args as PeerDiscoveredEventArgs;
					if (discoveredArgs != null)
					{
						// 增量处理此会话的cache
						cm.Update(discoveredArgs.Peers);

						// fire event with 'args'
						OnPeerDiscovered(discoveredArgs);
					}
					break;
				}
				#endregion

				#region PeerMessageSent
				case EventType.PeerMessageSent:
				{
					OnPeerMessageSent(args);
					break;
				}
				#endregion

				#region PeerMessageReceived
				case EventType.PeerMessageReceived:
				{
					OnPeerMessageReceived(args);
					break;
				}
				#endregion

				#region XConfMessageReceived
				case EventType.PeerConfMessageReceived:
				{
					OnPeerConfMessageReceived(args);
					break;
				}
				#endregion

				#region PeerMessageDeleted
				case EventType.PeerMessageDeleted:
				{
					OnPeerMessageDeleted(args);
					break;
				}
				#endregion

				#region UserModified
				case EventType.PeerModified:
				{
					// set as modified in cacheManager
					if (e != null)
					{
						// 增量处理此会话的cache
						cm.Update(e.Peer);

						// fire event with 'args'
						OnPeerDataChanged(e);

						// The name falls back to "???" when Peer is null.
						if (notifier != null)
							notifier.Notify("se_info", "user_modif", e.Peer == null ? "???" : e.Peer.Name);
					}
					break;
				}
				#endregion

				#region UserStateChanged
				case EventType.PeerOnlineStatusChanged:
				{
					// changed date in cacheManage
					var e1 = args as XPeerEventArgs;
					if (e1 != null)
					{
						// 增量处理此会话的cache
						cm.Update(e1.Peer);

						// fire event with 'args'
						OnPeerStateChanged(args as XPeerEventArgs);
					}
					break;
				}
				#endregion

				#region UserDataChanged
				case EventType.PeerDataChanged:
				{
					var e1 = args as XPeerEventArgs;
					if (e1 != null)
					{
						// Only notifies, picking online or offline wording from IsOnline; there is
						// no cache update and no event in this case.
						if (notifier != null)
							notifier.Notify("se_info", e1.Peer.IsOnline ? "Message.user_online" : "Message.user_offline", e1.Peer.Name);
					}
					break;
				}
				#endregion

				default:
				{
					// Not reached for the twelve declared types; only a type outside
					// SupportedEventTypes lands here.
					throw new NotSupportedException();
				}
			}
			#endregion
		}

		void OnPeerCreatedOrModified(EventArgs args)
		{
			#region OnPeerCreatedOrModified
			if (this.PeerCreatedOrModified != null)
				PeerCreatedOrModified(this, args);
			#endregion
		}

		void OnPeerAcceptRemote(EventArgs args)
		{
			#region OnPeerAcceptRemote
			if (PeerAcceptRemote != null)
				PeerAcceptRemote(this, args);
			#endregion
		}

		/// <summary>
		/// Attaches evh to the event matching eventType; PeerModified and PeerOnlineStatusChanged
		/// map to differently named events, and PeerDataChanged attaches nothing because that type
		/// never raises an event.
		/// </summary>
		public void Subcribe2Event(EventType eventType, EventHandler evh)
		{
			#region Subcribe2Event
			switch (eventType)
			{
				// XPeer的新增或者任意修改
				case EventType.PeerCreatedOrModified:
					this.PeerCreatedOrModified += evh;
					break;

				case EventType.PeerAcceptationRequest:
					this.PeerAcceptationRequest += evh;
					break;

				case EventType.PeerAcceptRemote:
					this.PeerAcceptRemote += evh;
					break;

				case EventType.PeerDiscovered:
					this.PeerDiscovered += evh;
					break;

				case EventType.PeerDeleted:
					this.PeerDeleted += evh;
					break;

				case EventType.PeerMessageReceived:
					this.PeerMessageReceived += evh;
					break;

				case EventType.PeerConfMessageReceived:
					this.PeerConfMessageReceived += evh;
					break;

				case EventType.PeerModified:
					this.PeerDataChanged += evh;
					break;

				case EventType.PeerOnlineStatusChanged:
					this.PeerStateChanged += evh;
					break;

				case EventType.PeerDataChanged:
					break;

				case EventType.PeerMessageDeleted:
					this.PeerMessageDeleted += evh;
					break;

				case EventType.PeerMessageSent:
					this.PeerMessageSent += evh;
					break;

				default:
					throw new NotSupportedException();
			} 
			#endregion
		}

		/// <summary>
		/// Mirrors Subcribe2Event case by case; removing a handler that was never attached leaves
		/// the event unchanged.
		/// </summary>
		public void Unsubcribe2Event(EventType eventType, EventHandler evh)
		{
			#region Unsubcribe2Event
			switch (eventType)
			{
				// XPeer的新增或者任意修改
				case EventType.PeerCreatedOrModified:
					this.PeerCreatedOrModified -= evh;
					break;

				case EventType.PeerAcceptationRequest:
					this.PeerAcceptationRequest -= evh;
					break;

				case EventType.PeerAcceptRemote:
					this.PeerAcceptRemote -= evh;
					break;

				case EventType.PeerDiscovered:
					this.PeerDiscovered -= evh;
					break;

				case EventType.PeerDeleted:
					this.PeerDeleted -= evh;
					break;

				case EventType.PeerMessageReceived:
					this.PeerMessageReceived -= evh;
					break;

				case EventType.PeerConfMessageReceived:
					this.PeerConfMessageReceived -= evh;
					break;

				case EventType.PeerModified:
					this.PeerDataChanged -= evh;
					break;

				case EventType.PeerOnlineStatusChanged:
					this.PeerStateChanged -= evh;
					break;

				case EventType.PeerDataChanged:
					break;

				case EventType.PeerMessageDeleted:
					this.PeerMessageDeleted -= evh;
					break;

				case EventType.PeerMessageSent:
					this.PeerMessageSent -= evh;
					break;

				default:
					throw new NotSupportedException();
			} 
			#endregion
		}
	}
}
