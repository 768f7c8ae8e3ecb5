/*
 * Handles group-related server events in three steps: it refreshes the client cache with any group
 * and peer data they carry, raises a matching .NET event, and for several membership and
 * delegation changes posts a user notice. HandleEvent always does the cache update first and then
 * switches on the kind. Because of that order, subscribers already see refreshed data, and even an
 * unsupported kind updates the cache before NotSupportedException is thrown. The notifier is
 * optional: every notice is guarded by a null check, so without it events are still raised.
 * Delegation changes also call PMZalreTix.Root services to load the group and the local peer, and
 * may show an alert directly.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
// ReSharper disable InconsistentNaming

namespace ZalreTix.Client.Remoting.Observer
{
    public class GroupObserver : IObserver
    {
        #region Fields
        /// <summary>
        /// Cache that HandleEvent fills before any subscriber runs. The constructor stores it
        /// without checking it.
        /// </summary>
        private readonly ICacheManager cm;
        /// <summary>
        /// May be null. Each use checks it first, so an observer built without one still raises
        /// events but posts no notices and skips delegation lookups.
        /// </summary>
        private readonly INotifier notifier;

        /// <summary>
        /// Twelve kinds, each mapped to its own event. Unlike the global observer, no two kinds
        /// share an event.
        /// </summary>
        private readonly EventType[] events =
                new[] {EventType.GroupMessageReceived
                            , EventType.GroupDiscovered
                            , EventType.GroupCreated
                            , EventType.GroupDeleted
                            , EventType.GroupStateChanged
                            , EventType.GroupPeerJoined
                            , EventType.GroupPeerLeaved
                            , EventType.GroupPeerJoinAsked
                            , EventType.GroupPeerRevoked
                            , EventType.GroupPeerUnrevoked
                            , EventType.GroupDelegationChanged
                            , EventType.GroupDataChanged
                            };
        #endregion

        #region Ctor
        /// <summary>
        /// Stores both references as given. Nothing is validated or subscribed here.
        /// </summary>
        public GroupObserver(ICacheManager cacheManager, INotifier notifier)
        {
            this.cm = cacheManager;
            this.notifier = notifier;
        }
        #endregion

        #region Events
        /// <summary>
        /// Each event is raised with this observer as sender and the args unchanged. The cache has
        /// already been updated by the time it fires.
        /// </summary>
        public event EventHandler GroupPeerUnrevoked;

        public event EventHandler GroupPeerRevoked;

        public event EventHandler GroupPeerJoinAsked;

        public event EventHandler GroupMessageReceived;

        public event EventHandler GroupDiscovered;

        public event EventHandler GroupCreated;

        public event EventHandler GroupDataChanged;

        public event EventHandler GroupDeleted;

        public event EventHandler GroupStateChanged;

        public event EventHandler GroupPeerJoined;

        public event EventHandler GroupPeerLeaved;

        public event EventHandler GroupDelegationChanged;

        #endregion

        #region EventHandlers
        /// <summary>
        /// Raises GroupPeerLeaved despite the shorter method name.
        /// </summary>
        private void OnGroupLeaved(EventArgs args)
        {
            if (GroupPeerLeaved != null)
                GroupPeerLeaved(this, args);
        }

        private void OnGroupPeerJoinAsked(EventArgs args)
        {
            if (GroupPeerJoinAsked != null)
                GroupPeerJoinAsked(this, args);
        }

        private void OnGroupCreated(EventArgs args)
        {
            if (GroupCreated != null)
                GroupCreated(this, args);
        }

        private void OnGroupPeerUnrevoked(EventArgs args)
        {
            if (GroupPeerUnrevoked != null)
                GroupPeerUnrevoked(this, args);
        }

        private void OnGroupPeerRevoked(EventArgs args)
        {
            if (GroupPeerRevoked != null)
                GroupPeerRevoked(this, args);
        }

        private void OnGroupDeleted(EventArgs args)
        {
            if (GroupDeleted != null)
                GroupDeleted(this, args);
        }

        private void OnGroupDataChanged(EventArgs args)
        {
            if (GroupDataChanged != null)
                GroupDataChanged(this, args);
        }

        private void OnGroupStateChanged(EventArgs args)
        {
            if (GroupStateChanged != null)
                GroupStateChanged(this, args);
        }

        private void OnGroupPeerJoined(EventArgs args)
        {
            if (GroupPeerJoined != null)
                GroupPeerJoined(this, args);
        }

        /// <summary>
        /// Only GroupMessageReceivedArgs reaches subscribers. Other argument types for this kind
        /// are dropped, so a handler can safely cast args to that type.
        /// </summary>
        private void OnGroupMessageReceived(EventArgs args)
        {
            if (args is GroupMessageReceivedArgs)
                if (GroupMessageReceived != null)
                    GroupMessageReceived(this, args);
        }

        private void OnGroupDelegationChanged(EventArgs args)
        {
            if (GroupDelegationChanged != null)
                GroupDelegationChanged(this, args);
        }
        #endregion

        #region IInitialize Members

        /// <summary>
        /// Same array instance on every call, not a copy.
        /// </summary>
        public IList<EventType> SupportedEventTypes
        {
            get { return events; }
        }

        /// <summary>
        /// The order is cache update, then event, then notice. A subscriber that throws therefore
        /// stops the notice for that case, while the cache has already been updated.
        /// </summary>
        public void HandleEvent(EventType eventType, EventArgs args)
        {
            #region Preamble
            // Cast once and reused by the leave, join, state and delete notices below. If args is
            // another type, those cases still raise their event but post no notice.
            var xargs = args as XGroupEventArgs;
            if (xargs != null)
            {
                // Both the group and the peer from the event are pushed into the cache, so later
                // lookups see the server's current copy.
                cm.Update(xargs.Group);
                cm.Update(xargs.Peer);
            }
            // Discovery args carry a collection of groups, which is written to the cache in one
            // call.
            if(args is GroupDiscoverEventArgs)
                cm.Update(((GroupDiscoverEventArgs)args).Groups);
            #endregion

            switch (eventType)
            {
                #region Membership Change Handling & Notification
                // Subscribers are raised before the notice is built.
                case EventType.GroupPeerUnrevoked:
                    OnGroupPeerUnrevoked(args);
                    {
                        // The inner braces scope revokedArgs to this case, so the next case can
                        // declare a variable with the same name. The notice takes four values in a
                        // fixed order: peer, group, revoking peer, message. Changing that order
                        // would change the formatted text.
                        var revokedArgs = args as XGroupPeerRevokedArgs;
                        if (notifier != null && revokedArgs != null)
                            notifier.Notify("se_info",
                            "peer_unrevoked",
                            revokedArgs.Peer.Name,
                            revokedArgs.Group.Name,
                            revokedArgs.RevokedByPeer.Name,
                            revokedArgs.Message);
                    }
                    break;
                case EventType.GroupPeerRevoked:
                    OnGroupPeerRevoked(args);
                    {
                        var revokedArgs = args as XGroupPeerRevokedArgs;
                        // Uses the same argument type as the unrevoke case. Only the message key
                        // differs.
                        if (notifier != null && revokedArgs != null)
                            notifier.Notify("se_info",
                            "peer_revoked",
                            revokedArgs.Peer.Name,
                            revokedArgs.Group.Name,
                            revokedArgs.RevokedByPeer.Name,
                            revokedArgs.Message);
                    }
                    break;
                // Raises the event only. No notice is posted for a join request.
                case EventType.GroupPeerJoinAsked:
                    OnGroupPeerJoinAsked(args);
                    break;
                case EventType.GroupPeerLeaved:
                    OnGroupLeaved(args);
                    // Needs xargs from the preamble. The notice is skipped when args is not an
                    // XGroupEventArgs.
                    if (notifier != null && xargs != null)
                        notifier.Notify("se_info",
                            "peer_left_normal"
                            , xargs.Peer.Name
                            , xargs.Group.Name
                            , xargs.Message);
                    break;
                case EventType.GroupPeerJoined:
                    OnGroupPeerJoined(args);
                    if (notifier != null && xargs != null)
                        notifier.Notify("se_info",
                            "group_join"
                            , xargs.Peer.Name
                            , xargs.Group.Name
                            , xargs.Message);
                    break;
                case EventType.GroupStateChanged:
                    OnGroupStateChanged(args);
                    // A notice is posted only when the new state is Active, and it uses the
                    // "group_created" key. The GroupCreated case itself posts nothing, so this is
                    // where users learn that a group now exists.
                    if (notifier != null && xargs != null && xargs.State == XGroupState.Active)
                        notifier.Notify("se_info",
                            "group_created",
                            xargs.Group.Name);
                    break;
                // Raises the event only. The cache was already refreshed in the preamble.
                case EventType.GroupDataChanged:
                    OnGroupDataChanged(args);
                    break;
                case EventType.GroupDeleted:
                    OnGroupDeleted(args);
                    if (notifier != null && xargs != null)
                        notifier.Notify("se_info",
                            "group_del",
                            xargs.Group.Name);
                    break;
                // Raises the event only. The user notice for a new group comes from the state
                // change to Active.
                case EventType.GroupCreated:
                    OnGroupCreated(args);
                    break;
                #endregion

                #region Discovers & Notification
                // The cache update for discovered groups has already run in the preamble.
                case EventType.GroupDiscovered:
                    OnGroupDiscover(args);
                    break;
                #endregion

                #region Message Handling & Notifications
                case EventType.GroupMessageReceived:
                    OnGroupMessageReceived(args);
                    break;
                #endregion

                #region Rights
                case EventType.GroupDelegationChanged:
                    OnGroupDelegationChanged(args);

                    // Only XDelegationChangedArgs produce a notice or alert. Other argument types
                    // just raise the event.
                    var dlArgs = args as XDelegationChangedArgs;
                    if(notifier != null && dlArgs != null)
                    {
                        // Loads the group by the delegation's group id so both branches can show
                        // its name. The lookup runs only when a notifier is present.
                        XGroup rootGroup = PMZalreTix.Root.GroupService.LoadGroupById(dlArgs.Delegation.GroupId);
                        // Create shows the new delegation. Every other change type is reported
                        // with the "del_delegation" key.
                        if (dlArgs.ChangeType == XChangeType.Create)
                        {
                           // The return leaves HandleEvent rather than just the switch. The effect
                           // is the same as break here, because nothing follows the switch and
                           // subscribers have already been raised.
                           if(dlArgs.Peer == null) return;
                            // The local peer is fetched fresh from the peer service and compared
                            // by Id, not by reference.
                            XPeer localPeer = PMZalreTix.Root.PeerService.GetLocalPeer();

                            // A delegation granted to the local peer is shown as an alert through
                            // the prompt factory, using the same key and arguments that a notice
                            // about another peer would use. Begin and End are converted to local
                            // time in both branches.
                            if(dlArgs.Peer.Id == localPeer.Id)
                            {
                                PMZalreTix.Root.PromptFactory.ShowAlert(
                                            LocalizedString.Get("new_delegation", rootGroup.Name, dlArgs.Peer.Name,
                                                    dlArgs.Delegation.Begin.ToLocalTime(), dlArgs.Delegation.End.ToLocalTime(),
                                                    dlArgs.Delegation.Comment));
                            }
                            else
                            {
                                notifier.Notify("se_info", "new_delegation",
                                                    rootGroup.Name, dlArgs.Peer.Name,
                                                    dlArgs.Delegation.Begin.ToLocalTime(), dlArgs.Delegation.End.ToLocalTime(),
                                                    dlArgs.Delegation.Comment);
                            }
                        }
                        else
                        { 
                            // A non-create notice carries only the group name and the begin time,
                            // converted to local time.
                            notifier.Notify("se_info", "del_delegation",
                                                rootGroup.Name,
                                                dlArgs.Delegation.Begin.ToLocalTime());
                        }
                    }
                    break;
                #endregion
                // Thrown only after the preamble has already updated the cache.
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Raises GroupDiscovered with the discovery args unchanged.
        /// </summary>
        private void OnGroupDiscover(EventArgs args)
        {
            if (GroupDiscovered != null)
            {
                GroupDiscovered(this, args);
            }
        }
        
        /// <summary>
        /// Each kind adds the handler to its own event. Adding the same handler twice makes it run
        /// twice.
        /// </summary>
        public void Subcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.GroupPeerUnrevoked:
                    GroupPeerUnrevoked += evh;
                    break;
                case EventType.GroupPeerRevoked:
                    GroupPeerRevoked += evh;
                    break;
                case EventType.GroupPeerJoinAsked:
                    GroupPeerJoinAsked += evh;
                    break;
                case EventType.GroupPeerLeaved:
                    GroupPeerLeaved += evh;
                    break;
                case EventType.GroupPeerJoined:
                    GroupPeerJoined += evh;
                    break;
                case EventType.GroupStateChanged:
                    GroupStateChanged += evh;
                    break;
                case EventType.GroupDataChanged:
                    GroupDataChanged += evh;
                    break;
                case EventType.GroupDeleted:
                    GroupDeleted += evh;
                    break;
                case EventType.GroupCreated:
                    GroupCreated += evh;
                    break;
                case EventType.GroupDiscovered:
                    GroupDiscovered += evh;
                    break;
                case EventType.GroupMessageReceived:
                    GroupMessageReceived += evh;
                    break;
                case EventType.GroupDelegationChanged:
                    GroupDelegationChanged += evh;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Removing a handler that was never added leaves the event unchanged.
        /// </summary>
        public void Unsubcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.GroupPeerUnrevoked:
                    GroupPeerUnrevoked -= evh;
                    break;
                case EventType.GroupPeerRevoked:
                    GroupPeerRevoked -= evh;
                    break;
                case EventType.GroupPeerJoinAsked:
                    GroupPeerJoinAsked -= evh;
                    break;
                case EventType.GroupPeerLeaved:
                    GroupPeerLeaved -= evh;
                    break;
                case EventType.GroupPeerJoined:
                    GroupPeerJoined -= evh;
                    break;
                case EventType.GroupStateChanged:
                    GroupStateChanged -= evh;
                    break;
                case EventType.GroupDataChanged:
                    GroupDataChanged -= evh;
                    break;
                case EventType.GroupDeleted:
                    GroupDeleted -= evh;
                    break;
                case EventType.GroupCreated:
                    GroupCreated -= evh;
                    break;
                case EventType.GroupDiscovered:
                    GroupDiscovered -= evh;
                    break;
                case EventType.GroupMessageReceived:
                    GroupMessageReceived -= evh;
                    break;
                case EventType.GroupDelegationChanged:
                    GroupDelegationChanged -= evh;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion
    }

}
