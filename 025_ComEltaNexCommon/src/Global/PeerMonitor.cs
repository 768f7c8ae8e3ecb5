using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using MonoTorrent.BEncoding;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Keeps what this peer knows of the others: where each was last seen and on which network,
    /// who is linked to which group, what waits to be sent, the relay state and the registration at
    /// the meeting point. A timer ticks the activity, takes silent peers offline and asks the
    /// synchronization to send what waits.
    /// </summary>
    public static class PeerMonitor
    {
        #region Types

        private class PeerInfo
        {
            public readonly Dictionary<NetworkType, string> Locations = new Dictionary<NetworkType, string>();
            public readonly Dictionary<NetworkType, DateTime> LastSeen = new Dictionary<NetworkType, DateTime>();
            public bool Monitored;
            public bool DirectlyConnected;
            public bool Relayable;
            public bool MessagePending;
            public bool Online;
            public DateTime LastMessage;
        }

        #endregion

        #region Fields

        /// <summary>Port a peer listens on when nothing else is configured.</summary>
        public const int DEFAULT_PORT = 6881;

        /// <summary>A peer not seen for this long on a network is no more connected on it.</summary>
        private static readonly TimeSpan PEER_TIMEOUT = TimeSpan.FromSeconds(180);
        private const int TICK_PERIOD = 10000;
        private const int MEETING_POINT_TIMEOUT = 20000;

        private static readonly object m_lock = new object();
        private static readonly Dictionary<Guid, PeerInfo> m_peers = new Dictionary<Guid, PeerInfo>();
        private static readonly Dictionary<Guid, List<Guid>> m_groups = new Dictionary<Guid, List<Guid>>();
        private static Guid m_local = Guid.Empty;
        private static Timer m_timer;
        private static IRelayManager m_relay_manager;
        private static RelayStateEventArgs m_relay_state = new RelayStateEventArgs(null, Global.RelayState.Disconnected);
        private static Exception m_last_error;
        private static string m_reachable_location;

        #endregion

        #region Events

        public static event EventHandler ActivityTicks;
        public static event EventHandler RefreshConnectionState;
        /// <summary>Messages wait for a peer (the sender is its id) that can be reached directly.</summary>
        public static event EventHandler MessageAvailable;
        /// <summary>Messages wait for a peer (the sender is its id) that only the relay reaches.</summary>
        public static event EventHandler<SendingEventArgs> MessageToRelay;
        public static event EventHandler<PeerStateEventArgs> PeerStateChanged;
        /// <summary>Raised with PeerStateChanged when the change came from the monitor's own checks.</summary>
        public static event EventHandler<PeerStateEventArgs> TriggeredPeerStateChanged;
        public static event EventHandler<MonitorStateEventArgs> PeerMonitoringStateChanged;
        public static event EventHandler<MonitorStateEventArgs> GroupMonitoringStateChanged;
        public static event EventHandler<ConnectivityEventArgs> ConnectivityChanged;
        public static event EventHandler<RelayStateEventArgs> RelayStateChanged;
        public static event EventHandler<ContactRequestEventArgs> ContactRequestAvailable;
        public static event EventHandler<LicenseRejectedArgs> LicenseRejected;
        public static event EventHandler<MonitorErrorArgs> Error;

        #endregion

        #region Start / stop

        public static void Init(Guid localPeerId)
        {
            lock (m_lock)
            {
                m_local = localPeerId;
                m_peers.Clear();
                m_groups.Clear();
            }
        }

        public static void Start()
        {
            lock (m_lock)
            {
                if (m_timer != null)
                    return;
                m_timer = new Timer(Tick, null, TICK_PERIOD, TICK_PERIOD);
                // From now on the local peer is monitored: its services start on the monitor's
                // thread (the desktop program's startup and the synchronization wait for it).
                Guid local = m_local;
                if (local != Guid.Empty)
                    ThreadPool.QueueUserWorkItem(delegate { Raise(PeerMonitoringStateChanged, new MonitorStateEventArgs(local, true)); });
            }
        }

        public static void Stop()
        {
            lock (m_lock)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        private static void Tick(object state)
        {
            try
            {
                Raise(ActivityTicks, EventArgs.Empty);
                CheckConnectivity();
                ForceSynchronization();
            }
            catch (Exception e)
            {
                OnError("monitor_tick", e);
            }
        }

        #endregion

        #region Peers

        public static List<Guid> Peers
        {
            get { lock (m_lock) return new List<Guid>(m_peers.Keys); }
        }

        public static void MonitorPeer(Guid pid)
        {
            if (pid == Guid.Empty || pid == m_local) return;
            lock (m_lock)
            {
                PeerInfo p = Get(pid, true);
                if (p.Monitored) return;
                p.Monitored = true;
            }
            Raise(PeerMonitoringStateChanged, new MonitorStateEventArgs(pid, true));
        }

        public static void RemovePeer(Guid pid)
        {
            bool removed;
            lock (m_lock)
            {
                removed = m_peers.Remove(pid);
                foreach (List<Guid> members in m_groups.Values) members.Remove(pid);
            }
            if (removed) Raise(PeerMonitoringStateChanged, new MonitorStateEventArgs(pid, false));
        }

        public static bool IsKnown(Guid pid)
        {
            lock (m_lock) return m_peers.ContainsKey(pid);
        }

        /// <summary>
        /// The peer answered on a network: its location is kept and, if it was offline, it goes
        /// online. A negative port keeps the port known before; with none known, no location is kept.
        /// </summary>
        public static void PeerWasSeen(Guid pid, byte[] ip, int port, NetworkType nt)
        {
            if (pid == Guid.Empty || pid == m_local) return;
            bool cameOnline;
            lock (m_lock)
            {
                PeerInfo p = Get(pid, true);
                string old;
                p.Locations.TryGetValue(nt, out old);
                if (port < 0 && old != null)
                    port = int.Parse(old.Substring(old.LastIndexOf(':') + 1));
                // a sighting without a port (and none known before) gives no place to reach the peer
                if (ip != null && ip.Length > 0 && port >= 0)
                    p.Locations[nt] = new IPAddress(ip) + ":" + port;
                p.LastSeen[nt] = DateTime.Now;
                cameOnline = !p.Online;
                p.Online = true;
            }
            if (cameOnline) OnPeerState(pid, true, false);
        }

        /// <summary>The connection to the peer on that network was lost.</summary>
        public static void LostPeer(Guid pid, string location, NetworkType nt)
        {
            bool wentOffline = false;
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                if (p == null) return;
                string known;
                if (p.Locations.TryGetValue(nt, out known) && (location == null || known == location))
                    p.Locations.Remove(nt);
                p.LastSeen.Remove(nt);
                if (p.Online && !IsReachable(p))
                {
                    p.Online = false;
                    wentOffline = true;
                }
            }
            if (wentOffline) OnPeerState(pid, false, false);
        }

        public static void DisconnectPeer(Guid pid, NetworkType nt)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                if (p == null) return;
                p.DirectlyConnected = false;
            }
            LostPeer(pid, null, nt);
        }

        /// <summary>The peer was seen on some network within the timeout.</summary>
        public static bool IsConnected(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                return p != null && IsReachable(p);
            }
        }

        public static bool IsConnected(Guid pid, NetworkType nt)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                DateTime seen;
                return p != null && p.LastSeen.TryGetValue(nt, out seen) && DateTime.Now - seen < PEER_TIMEOUT;
            }
        }

        public static bool IsAvailableOn(Guid pid, NetworkType nt)
        {
            if (nt == NetworkType.Relay) return IsPeerRelayable(pid);
            return IsConnected(pid, nt);
        }

        /// <summary>"ip:port" where the peer was last seen on that network, or null.</summary>
        public static string GetLocation(Guid pid, NetworkType nt)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                string loc;
                return p != null && p.Locations.TryGetValue(nt, out loc) ? loc : null;
            }
        }

        /// <summary>"ip:port" where the peer was last seen directly, or null.</summary>
        public static string GetLocation(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                if (p == null) return null;
                string loc = null;
                DateTime best = DateTime.MinValue;
                foreach (KeyValuePair<NetworkType, string> l in p.Locations)
                {
                    DateTime seen;
                    if (l.Key != NetworkType.Relay && p.LastSeen.TryGetValue(l.Key, out seen) && seen > best && DateTime.Now - seen < PEER_TIMEOUT)
                    {
                        best = seen;
                        loc = l.Value;
                    }
                }
                return loc;
            }
        }

        public static void SetPeerDirectConnection(Guid pid, bool connected)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, connected);
                if (p != null) p.DirectlyConnected = connected;
            }
        }

        public static bool IsPeerDirectlyConnected(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                return p != null && p.DirectlyConnected;
            }
        }

        /// <summary>The relay reaches this peer.</summary>
        public static void CanRelayPeer(Guid pid)
        {
            bool cameOnline;
            lock (m_lock)
            {
                PeerInfo p = Get(pid, true);
                p.Relayable = true;
                p.LastSeen[NetworkType.Relay] = DateTime.Now;
                cameOnline = !p.Online;
                p.Online = true;
            }
            if (cameOnline) OnPeerState(pid, true, false);
        }

        public static void MustNotRelayPeer(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                if (p == null) return;
                p.Relayable = false;
            }
            LostPeer(pid, null, NetworkType.Relay);
        }

        public static bool IsPeerRelayable(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                return p != null && p.Relayable;
            }
        }

        /// <summary>Peers seen at least once since the start and still online.</summary>
        public static List<Guid> GetWorkingPeers()
        {
            List<Guid> l = new List<Guid>();
            lock (m_lock)
                foreach (KeyValuePair<Guid, PeerInfo> p in m_peers)
                    if (p.Value.Online) l.Add(p.Key);
            return l;
        }

        public static bool IAmWorkingWith(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                return p != null && p.Online;
            }
        }

        /// <summary>Online peers reached only through the relay.</summary>
        public static List<Guid> GetOnWANOnlyPeers()
        {
            List<Guid> l = new List<Guid>();
            foreach (Guid pid in GetWorkingPeers())
                if (GetLocation(pid) == null && IsPeerRelayable(pid)) l.Add(pid);
            return l;
        }

        /// <summary>The peer shares the group with us and the relay is the only way to it.</summary>
        public static bool IsOnWANOnly(Guid gid, Guid pid)
        {
            return IsMemberOfGroup(gid, pid) && GetLocation(pid) == null && IsPeerRelayable(pid);
        }

        #endregion

        #region Groups

        /// <summary>Links the group to these members; the group becomes monitored when it is new or
        /// this peer is linked to it (again: it joined, its registration was accepted).</summary>
        public static void CreateGroupLinks(Guid gid, IEnumerable<Guid> members)
        {
            bool isNew, local = false;
            lock (m_lock)
            {
                List<Guid> l;
                isNew = !m_groups.TryGetValue(gid, out l);
                if (isNew) m_groups[gid] = l = new List<Guid>();
                foreach (Guid pid in members)
                {
                    if (!l.Contains(pid)) l.Add(pid);
                    if (pid != m_local) Get(pid, true);
                    else local = true;
                }
            }
            if (isNew || local) Raise(GroupMonitoringStateChanged, new MonitorStateEventArgs(gid, true));
        }

        /// <summary>The peer left the group; when it is this peer, the group is no more monitored.</summary>
        public static void DropGroupLinks(Guid gid, Guid pid)
        {
            bool dropped = false;
            lock (m_lock)
            {
                List<Guid> l;
                if (!m_groups.TryGetValue(gid, out l)) return;
                l.Remove(pid);
                if (pid == m_local)
                {
                    m_groups.Remove(gid);
                    dropped = true;
                }
            }
            if (dropped) Raise(GroupMonitoringStateChanged, new MonitorStateEventArgs(gid, false));
        }

        public static bool KnowGroup(Guid gid)
        {
            lock (m_lock) return m_groups.ContainsKey(gid);
        }

        /// <summary>
        /// A copy of the group's members; null for a group not known (callers fall back to all
        /// peers then).
        /// </summary>
        public static List<Guid> GetGroupMembers(Guid gid)
        {
            lock (m_lock)
            {
                List<Guid> l;
                return m_groups.TryGetValue(gid, out l) ? new List<Guid>(l) : null;
            }
        }

        public static bool IsMemberOfGroup(Guid gid, Guid pid)
        {
            lock (m_lock)
            {
                List<Guid> l;
                return m_groups.TryGetValue(gid, out l) && l.Contains(pid);
            }
        }

        public static List<Guid> GetPeerGroups(Guid pid)
        {
            List<Guid> l = new List<Guid>();
            lock (m_lock)
                foreach (KeyValuePair<Guid, List<Guid>> g in m_groups)
                    if (g.Value.Contains(pid)) l.Add(g.Key);
            return l;
        }

        /// <summary>The other members of the groups the peer belongs to.</summary>
        public static List<Guid> GetNeighbours(Guid pid)
        {
            List<Guid> l = new List<Guid>();
            lock (m_lock)
                foreach (List<Guid> members in m_groups.Values)
                    if (members.Contains(pid))
                        foreach (Guid m in members)
                            if (m != pid && m != m_local && !l.Contains(m)) l.Add(m);
            return l;
        }

        #endregion

        #region Messages

        /// <summary>A message for the peer waits to be sent.</summary>
        public static void MessageSentTo(Guid pid, Guid gid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                if (p == null) return;
                p.MessagePending = true;
                p.LastMessage = DateTime.Now;
            }
        }

        /// <summary>Returns whether messages waited for the peer, and forgets them.</summary>
        public static bool CheckAndResetMessage(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                if (p == null || !p.MessagePending) return false;
                p.MessagePending = false;
                return true;
            }
        }

        /// <summary>A peer can be synchronized when it is online and reachable.</summary>
        public static bool CanSynchronize(Guid pid)
        {
            lock (m_lock)
            {
                PeerInfo p = Get(pid, false);
                return p != null && p.Online && IsReachable(p);
            }
        }

        /// <summary>Asks for every online peer with waiting messages to be synchronized.</summary>
        public static void ForceSynchronization()
        {
            List<Guid> direct = new List<Guid>();
            List<Guid> relayed = new List<Guid>();
            lock (m_lock)
                foreach (KeyValuePair<Guid, PeerInfo> p in m_peers)
                    if (p.Value.MessagePending && p.Value.Online)
                        (HasDirectLocation(p.Value) ? direct : relayed).Add(p.Key);
            foreach (Guid pid in direct) Raise(MessageAvailable, pid, EventArgs.Empty);
            foreach (Guid pid in relayed) Raise(MessageToRelay, pid, new SendingEventArgs(true));
        }

        #endregion

        #region Connectivity

        public static bool AmIReachable
        {
            get { return m_reachable_location != null; }
        }

        public static void SetReachableLocation(byte[] address, int port)
        {
            m_reachable_location = new IPAddress(address) + ":" + port;
        }

        /// <summary>Takes offline the peers not seen within the timeout on any network.</summary>
        public static void CheckConnectivity()
        {
            List<Guid> lost = new List<Guid>();
            lock (m_lock)
            {
                foreach (KeyValuePair<Guid, PeerInfo> p in m_peers)
                {
                    if (p.Value.Online && !IsReachable(p.Value))
                    {
                        p.Value.Online = false;
                        lost.Add(p.Key);
                    }
                }
            }
            foreach (Guid pid in lost) OnPeerState(pid, false, true);
        }

        public static void RefreshConnectionsState()
        {
            CheckConnectivity();
            Raise(RefreshConnectionState, EventArgs.Empty);
        }

        #endregion

        #region Relay

        public static IRelayManager RelayManager
        {
            get { return m_relay_manager; }
        }

        public static void RegisterRelayManager(IRelayManager manager)
        {
            m_relay_manager = manager;
        }

        public static List<RelayServer> RelayLocation
        {
            get { return Data.RelayLocation; }
        }

        public static RelayStateEventArgs RelayState
        {
            get { return m_relay_state; }
        }

        public static void ChangeRelayState(RelayStateEventArgs e)
        {
            Global.RelayState old = m_relay_state.State;
            m_relay_state = e;
            Raise(RelayStateChanged, e);
            bool connected = e.State == Global.RelayState.Connected;
            if (connected != (old == Global.RelayState.Connected))
                Raise(ConnectivityChanged, new ConnectivityEventArgs(NetworkType.Relay, e.Message));
        }

        #endregion

        #region Meeting point

        public static Exception LastError
        {
            get { return m_last_error; }
        }

        public static bool RegisterOnWAN(string name, string description, string publicKey)
        {
            return RegisterOnWAN(name, string.Empty, description, publicKey);
        }

        /// <summary>
        /// Registers this peer at the meeting point, so peers on the Internet can find it. A failed
        /// registration throws (the error is kept in LastError).
        /// </summary>
        public static bool RegisterOnWAN(string name, string email, string description, string publicKey)
        {
            if (AskMeetingPoint("register", "pid", m_local.ToString(), "name", name, "email", email,
                "description", description, "key", publicKey) == null)
                throw m_last_error;
            return true;
        }

        public static void UnregisterOnWAN(string publicKey)
        {
            AskMeetingPoint("unregister", "pid", m_local.ToString(), "key", publicKey);
        }

        /// <summary>Whether the peer is registered at the meeting point; null when it can't say.</summary>
        public static bool? IsRegisterOnWeb(Guid pid)
        {
            BEncodedDictionary r = AskMeetingPoint("status", "pid", pid.ToString());
            IBEncodedValue v;
            if (r == null || !r.TryGetValue("registered", out v) || !(v is BEncodedNumber)) return null;
            return ((BEncodedNumber)v).Number != 0;
        }

        /// <summary>Finds the registered peers whose name or e-mail matches the request.</summary>
        public static List<Dictionary<string, string>> SearchPeerOnWAN(string request)
        {
            List<Dictionary<string, string>> l = new List<Dictionary<string, string>>();
            BEncodedDictionary r = AskMeetingPoint("search", "pattern", request);
            IBEncodedValue v;
            if (r == null || !r.TryGetValue("peers", out v) || !(v is BEncodedList)) return l;
            foreach (IBEncodedValue item in (BEncodedList)v)
            {
                BEncodedDictionary pd = item as BEncodedDictionary;
                if (pd == null) continue;
                Dictionary<string, string> props = new Dictionary<string, string>();
                foreach (KeyValuePair<BEncodedString, IBEncodedValue> kv in pd)
                    props[kv.Key.Text] = kv.Value.ToString();
                l.Add(props);
            }
            return l;
        }

        /// <summary>Asks the meeting point to certify this peer's e-mail address.</summary>
        public static void CertifyMe(string name, string email)
        {
            if (AskMeetingPoint("certify", "pid", m_local.ToString(), "name", name, "email", email) == null && m_last_error != null)
                throw m_last_error;
        }

        /// <summary>
        /// Sends one form-encoded request (cmd=action and the fields) through the relay manager. The
        /// answer is a bencoded dictionary; an "error" key
        /// makes the call fail (kept in LastError), "license" refused raises LicenseRejected, and
        /// "contacts" carries contact requests waiting for this peer.
        /// </summary>
        private static BEncodedDictionary AskMeetingPoint(string action, params string[] fields)
        {
            try
            {
                if (m_relay_manager == null) throw new InvalidOperationException("No relay manager registered");
                StringBuilder req = new StringBuilder("cmd=" + action);
                for (int i = 0; i + 1 < fields.Length; i += 2)
                    req.Append('&').Append(fields[i]).Append('=').Append(Uri.EscapeDataString(fields[i + 1] ?? string.Empty));
                BEncodedDictionary answer = m_relay_manager.AskToMeetingPoint(req.ToString(), MEETING_POINT_TIMEOUT) as BEncodedDictionary;
                if (answer == null) throw new InvalidOperationException("Invalid answer of the meeting point");
                IBEncodedValue v;
                if (answer.TryGetValue("license", out v) && v.ToString() == "rejected")
                    Raise(LicenseRejected, new LicenseRejectedArgs());
                if (answer.TryGetValue("contacts", out v) && v is BEncodedList)
                    OnContactRequests((BEncodedList)v);
                if (answer.TryGetValue("error", out v))
                    throw new InvalidOperationException(v.ToString());
                m_last_error = null;
                return answer;
            }
            catch (Exception e)
            {
                m_last_error = e;
                OnError("meeting_point_" + action, e);
                return null;
            }
        }

        private static void OnContactRequests(BEncodedList contacts)
        {
            List<ContactRequest> l = new List<ContactRequest>();
            foreach (IBEncodedValue item in contacts)
            {
                BEncodedDictionary c = item as BEncodedDictionary;
                IBEncodedValue from, step, props;
                if (c == null || !c.TryGetValue("from", out from) || !c.TryGetValue("step", out step)) continue;
                ContactRequest cr = new ContactRequest(new Guid(from.ToString()), (int)((BEncodedNumber)step).Number, m_local, null);
                if (c.TryGetValue("props", out props)) cr.SetRawProperties(props.ToString());
                l.Add(cr);
            }
            if (l.Count > 0) Raise(ContactRequestAvailable, new ContactRequestEventArgs(l));
        }

        #endregion

        #region Helpers

        private static PeerInfo Get(Guid pid, bool create)
        {
            PeerInfo p;
            if (!m_peers.TryGetValue(pid, out p) && create)
                m_peers[pid] = p = new PeerInfo();
            return p;
        }

        private static bool IsReachable(PeerInfo p)
        {
            foreach (DateTime seen in p.LastSeen.Values)
                if (DateTime.Now - seen < PEER_TIMEOUT) return true;
            return false;
        }

        private static bool HasDirectLocation(PeerInfo p)
        {
            foreach (NetworkType nt in p.Locations.Keys)
                if (nt != NetworkType.Relay) return true;
            return false;
        }

        private static void OnPeerState(Guid pid, bool online, bool triggered)
        {
            PeerStateEventArgs e = new PeerStateEventArgs(pid, online);
            Raise(PeerStateChanged, e);
            if (triggered) Raise(TriggeredPeerStateChanged, e);
        }

        private static void OnError(string message, Exception e)
        {
            Trace.WriteLine(message + ": " + e);
            Raise(Error, new MonitorErrorArgs(message, e));
        }

        private static void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            Raise(handler, null, e);
        }

        private static void Raise<T>(EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler == null) return;
            foreach (EventHandler<T> h in handler.GetInvocationList())
            {
                try { h(sender, e); }
                catch (Exception ex) { Trace.WriteLine("PeerMonitor handler: " + ex); }
            }
        }

        private static void Raise(EventHandler handler, EventArgs e)
        {
            Raise(handler, null, e);
        }

        private static void Raise(EventHandler handler, object sender, EventArgs e)
        {
            if (handler == null) return;
            foreach (EventHandler h in handler.GetInvocationList())
            {
                try { h(sender, e); }
                catch (Exception ex) { Trace.WriteLine("PeerMonitor handler: " + ex); }
            }
        }

        #endregion
    }
}
