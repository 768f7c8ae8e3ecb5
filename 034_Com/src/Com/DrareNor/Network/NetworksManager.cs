/*
 * Routes outgoing messages over registered network handlers and passes incoming ones to registered
 * message handlers, through one shared instance. Network handlers are kept sorted by Priority and
 * are started when they are registered. Their connectivity events keep a ConnectionContext for
 * each known peer, listing the handlers that currently reach that peer. A peer's context is
 * created only by the first valid message received from that peer, so sending to a peer returns
 * false until that peer has been heard from. The shared collections and each context are locked on
 * the object itself while they are changed.
 */
using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Configuration;
using Com.DrareNor.Network.Message;
using System.Diagnostics;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.ToolBox;

namespace Com.DrareNor.Network
{
    public delegate void GroupListChangeHandler(Guid id, bool added_);

    public delegate void PeerStatusChanged(Guid id, bool appear);

    public class NetworksManager : IInitializable, IDisposable
    {
        #region INSTANCE

        /// <summary>
        /// Created once when the type is initialised; the private constructor below keeps it the
        /// only instance.
        /// </summary>
        private readonly static NetworksManager _instance = new NetworksManager();

        public static NetworksManager Instance
        {
            get { return NetworksManager._instance; }
        }

        #endregion

        /// <summary>
        /// Kept in ascending Priority order by RegisterNetworkHandler, and group routing tries
        /// handlers in that order.
        /// </summary>
        private List<INetworkHandler> _networks = new List<INetworkHandler>();
        /// <summary>
        /// Maps a peer id to the context holding the handlers that reach that peer; entries are
        /// added only in HandleMessage.
        /// </summary>
        private Dictionary<Guid, ConnectionContext> _peersNet = new Dictionary<Guid, ConnectionContext>();
        private List<INetMessageHandler> _msgHndl = new List<INetMessageHandler>();
        /// <summary>
        /// Set by the first registration and cleared when the last handler is unregistered; both
        /// routing methods return false while it is false.
        /// </summary>
        private bool _netAvailable = false;

        private NetworksManager() { }

        private bool TryGetPeerContext(Guid pid, out ConnectionContext cc)
        {
            lock (_peersNet)
            {
                return _peersNet.TryGetValue(pid, out cc);
            }
        }

        public void RegisterNetworkHandler(INetworkHandler nh)
        {
            if (nh == null) throw new ArgumentNullException("nh");

            // Sorting, subscribing and starting happen under one lock, so routing never sees a
            // handler in the list that is not yet wired up.
            lock (_networks)
            {
                if (!_networks.Contains(nh))
                {
                    // The new handler goes after every existing handler with the same or lower
                    // Priority, so equal priorities keep their registration order. With priorities
                    // [1,3,3,5] and a new 3, the loop stops at the 5, index is 3, and the result
                    // is [1,3,3,3,5].
                    int index = 0;

                    for (int i = 0; i < _networks.Count; i++)
                    {
                        if (_networks[i].Priority > nh.Priority)
                        {
                            break;
                        }
                        index += 1;
                    }

                    _networks.Insert(index, nh);
                    // The manager subscribes before Start so that it does not miss connectivity
                    // changes raised during start-up.
                    nh.ConnectivityStateChanged += new EventHandler<ConnectivityChangeEventArgs>(nh_ConnectivityStateChanged);
                    nh.Start();
                    if (!_netAvailable) _netAvailable = true;
                }
            }
        }

        public void UnregisterNetworkHandler(INetworkHandler nh)
        {
            if (nh == null) throw new ArgumentNullException("nh");

            lock (_networks)
            {
                if (_networks.Contains(nh))
                {
                    nh.Stop();
                    nh.ConnectivityStateChanged -= nh_ConnectivityStateChanged;
                    _networks.Remove(nh);
                    // Removing the last handler makes every later send fail at once, without any
                    // lookup.
                    if (_networks.Count == 0) _netAvailable = false;
                }
            }
        }

        public void RegisterMessageHandler(INetMessageHandler mh)
        {
            if (mh == null) throw new ArgumentNullException("mh");

            lock (_msgHndl)
            {
                // Duplicates are ignored, so a handler is offered each message at most once.
                if (!_msgHndl.Contains(mh)) _msgHndl.Add(mh);
            }
        }

        public void UnregisterMessageHandler(INetMessageHandler mh)
        {
            if (mh == null) throw new ArgumentNullException("mh");

            lock (_msgHndl)
            {
                _msgHndl.Remove(mh);
            }
        }

        public void ConnectToPeer(Guid pid) { }

        public bool SendToPeer(Guid pid, INetMessage msg)
        {
            return RouteMessageToPeer(pid, msg);
        }

        public bool SendToGroup(Guid gid, Guid fpid, INetMessage msg)
        {
            // Only the group id and the message are passed on.
            return RouteMessageToGroup(gid, msg);
        }

        private bool RouteMessageToPeer(Guid pid, INetMessage msg)
        {
            if (!_netAvailable) return false;
            ConnectionContext cc;
            // A peer with no context has never sent a valid message, so no handler is known to
            // reach it.
            if (!TryGetPeerContext(pid, out cc) || cc == null) return false;
            bool findExclusive = false;
            // Locking the context keeps connectivity events from changing its handler list during
            // the loop.
            lock (cc)
            {
                // These handlers are in the order they joined the context, not in Priority order.
                List<INetworkHandler> handlers = cc.NetworkHandlers;
                for (int i = 0; i < handlers.Count; i++)
                {
                    // After an Exclusive handler has sent successfully, the rest of the handlers
                    // are tried only if their usage is Mandatory. A failed send does not set this
                    // flag, so the next handler is still tried.
                    if (findExclusive && handlers[i].NetworkUsage != NetworkUsage.Mandatory)
                    {
                        continue;
                    }
                    if (!handlers[i].Send(pid, msg))
                    {
                        continue;
                    }
                    if (handlers[i].NetworkUsage == NetworkUsage.Exclusive) findExclusive = true;
                }
            }
            // The result only shows that a context was found, not that any handler accepted the
            // message.
            return true;
        }

        private bool RouteMessageToGroup(Guid gid, INetMessage msg)
        {
            if (!_netAvailable) return false;
            bool success = false;
            lock (_networks)
            {
                bool findExclusive = false;
                for (int i = 0; i < _networks.Count; i++)
                {
                    // Only handlers that declare group support take part, in Priority order, with
                    // the same Exclusive and Mandatory rule as single-peer routing.
                    if (!_networks[i].HandleGroupSending) continue;
                    if (findExclusive && _networks[i].NetworkUsage != NetworkUsage.Mandatory) continue;
                    if (!_networks[i].SendToGroup(gid, msg))
                    {
                        continue;
                    }
                    success = true;
                    if (_networks[i].NetworkUsage == NetworkUsage.Exclusive) findExclusive = true;
                }
            }

            // If no handler sent to the group, the message goes to each member that PeerMonitor
            // lists, one by one, through single-peer routing. Each member is sent to only if it
            // already has a context.
            if (!success)
            {
                List<Guid> mids = PeerMonitor.GetGroupMembers(gid);
                foreach (Guid mid in mids)
                {
                    RouteMessageToPeer(mid, msg);
                }
            }

            return true;
        }

        public void HandleMessage(INetworkHandler netHndl, AMessageHeader head, byte[] msg)
        {
            // Messages without a header or payload, or with a payload shorter than 10 bytes, are
            // dropped without a trace.
            if (head == null || msg == null || msg.Length < 10)
                return;

            ConnectionContext cc;

            // Checked once and again inside the lock that guards the add, so two first messages
            // from the same peer cannot both add a context. Messages from peers the PeerMonitor
            // does not know are dropped.
            if (!TryGetPeerContext(head.FromPeerID, out cc))
            {
                lock (_peersNet)
                {
                    if (!_peersNet.TryGetValue(head.FromPeerID, out cc))
                    {
                        if (PeerMonitor.IsKnown(head.FromPeerID))
                        {
                            cc = new ConnectionContext(head.FromPeerID);
                            // A new context starts with only the handler that delivered this
                            // message; other handlers join it through connectivity events.
                            cc.NetworkHandlers.Add(netHndl);
                            _peersNet.Add(head.FromPeerID, cc);
                        }
                        else return;
                    }
                }
            }

            bool handled = false;
            // Message handlers are tried in registration order, and the first one whose TryHandle
            // returns true takes the message.
            foreach (INetMessageHandler h in _msgHndl)
            {
                if (h.TryHandle(cc, head, msg))
                {
                    handled = true;
                    break;
                }
            }

            if (!handled)
            {
                // A message no handler took is only written to the trace.
                Trace.WriteLine("!> FHndlMsg [" + head.MessageID + " from " + head.FromPeerID + "]");
            }
        }

        private void nh_ConnectivityStateChanged(object sender, ConnectivityChangeEventArgs e)
        {
            INetworkHandler nh = sender as INetworkHandler;
            if (nh == null) return;
            ConnectionContext cc;
            // A non-empty PeerId means the event concerns one peer. Handlers are added to or
            // removed from that peer's context only if it exists, and a handler already in the
            // list is not added twice.
            if (e.PeerId != Guid.Empty)
            {
                if (!TryGetPeerContext(e.PeerId, out cc)) return;
                lock (cc)
                {
                    List<INetworkHandler> nhs = cc.NetworkHandlers;
                    if (e.NetworkState == NetworkState.Connected)
                    {
                        if (!nhs.Contains(nh)) nhs.Add(nh);
                    }
                    else
                    {
                        nhs.Remove(nh);
                    }
                }
            }
            else if (e.NetworkState != NetworkState.Connected)
            {
                List<ConnectionContext> ctxs;
                lock (_peersNet)
                {
                    // The values are copied under the dictionary lock so that each context is then
                    // locked on its own, without holding the dictionary lock during the loop.
                    ctxs = new List<ConnectionContext>(_peersNet.Values);
                }
                foreach (ConnectionContext ctx in ctxs)
                {
                    lock (ctx)
                    {
                        ctx.NetworkHandlers.Remove(nh);
                    }
                }
            }
        }

        #region IInitializable Members

        /// <summary>
        /// Holds no keys, so GetPropertyKeys returns an empty list.
        /// </summary>
        private static readonly string[] _propKeys = new string[] { };

        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        public List<string> GetPropertyKeys()
        {
            return new List<String>(_propKeys);
        }

        public string GetValue(string key)
        {
            // No key is supported: after the check, every call throws NotSupportedException.
            Assert.IsValid(key);
            throw new NotSupportedException();
        }

        public void SetValue(string key, String value)
        {
            Assert.IsValid(key);
            throw new NotSupportedException();
        }

        public bool IsPersistent(string key)
        {
            // Returns true for any key.
            return true;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public List<IInitializable> GetIInitializableList()
        {
            return null;
        }

        public String Name
        {
            get { return "NetMan"; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Each handler is disposed inside its own try, so an exception from one handler is
            // written to the console and the remaining handlers are still disposed.
            foreach (INetworkHandler nh in _networks)
            {
                try
                {
                    nh.Dispose();
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine("!> " + ex);
                }
            }

            lock (_networks)
            {
                _networks.Clear();
            }

            // Only message handlers that implement IDisposable are disposed; the others are left
            // as they are.
            foreach (INetMessageHandler mh in _msgHndl)
            {
                try
                {
                    IDisposable idsp = mh as IDisposable;
                    if (idsp != null) idsp.Dispose();
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine("!> " + ex);
                }
            }
        }

        #endregion
    }
}
