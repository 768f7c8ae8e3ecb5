using System;
using System.Collections.Generic;
using System.Net;
using Com.DrareNor.Configuration;
using Com.DrareNor.Network;
using Com.DrareNor.Network.Message;
using Com.DrareNor.Network.Utils;
using Com.EltaNex.Common.Global;
using Xunit;

namespace ZalreTix.Tests
{
    public class P034NetworkTests
    {
        static readonly Uri Target = new Uri("http://updates.invalid/file");

        /// <summary>
        /// This runs in a fresh domain so ProxyHelper's static state starts from the settings file
        /// alone. The result fields, in order, are: none maps to the default proxy, the stored
        /// setting, the explicit proxy, the saved setting, WebRequest's default updated, and then
        /// the credentials.
        /// </summary>
        static void ResolveProxy()
        {
            IWebProxy none = ProxyHelper.GetProxyFromConfig(Target);
            string r = (none == ProxyHelper.DefaultWebProxy) + "|" + ProxyHelper.GetProxyConfiguration();
            ProxyHelper.SetProxyConfiguration("http://127.0.0.1:3128/");
            r += "|" + ProxyHelper.GetProxyFromConfig(Target).GetProxy(Target) + "|" + ProxyHelper.GetProxyConfiguration()
                + "|" + (WebRequest.DefaultWebProxy == ProxyHelper.GetProxyFromConfig(Target));
            // credentials saved for the proxy's host (as the 407 dialog does) go with it from the next resolution
            CredentialHelper.SaveCredentials("Proxy_[127.0.0.1]", new NetworkCredential("ann", "pw", "corp"));
            ProxyHelper.ResetProxyState();
            NetworkCredential c = (NetworkCredential)ProxyHelper.GetProxyFromConfig(Target).Credentials;
            FreshDomain.Result(r + "|" + c.Domain + "\\" + c.UserName + ":" + c.Password);
        }

        [Fact]
        public void Proxy_NoneUsesSystemDefault_ExplicitIsSavedAndUsed()
        {
            // The program settings start with the proxy set to none.
            string dir = FreshDomain.ProgramDir("<add key=\"Proxy\" value=\"none\"/>");
            Assert.Equal(@"True|none|http://127.0.0.1:3128/|http://127.0.0.1:3128/|True|corp\ann:pw", FreshDomain.Run(ResolveProxy, dir));
        }

        /// <summary>
        /// This transport records each send as "name&gt;peer" or "name&gt;&gt;group". Fails makes
        /// the sends report failure.
        /// </summary>
        class Net : INetworkHandler
        {
            public List<string> Sent = new List<string>();
            public string Name;
            public NetworkUsage Usage;
            public bool Group, Fails;
            public int Prio;
            public Net(string name, int prio, NetworkUsage usage, bool group = false) { Name = name; Prio = prio; Usage = usage; Group = group; }
            public string Type { get { return Name; } }
            public bool HandleGroupSending { get { return Group; } }
            public NetworkUsage NetworkUsage { get { return Usage; } }
            public int Priority { get { return Prio; } }
            public event EventHandler<ConnectivityChangeEventArgs> ConnectivityStateChanged;
            public void Init() { }
            public void Start() { }
            public void Stop() { }
            public bool CheckActivity() { return true; }
            public bool TryConnectPeer(Guid pid) { return false; }
            public bool IsConnected(Guid pid) { return true; }
            public void Resume() { }
            public bool CanResume { get { return false; } }
            public bool Send(Guid pid, INetMessage msg) { Sent.Add(Name + ">" + pid); return !Fails; }
            public bool SendToGroup(Guid gid, INetMessage msg) { Sent.Add(Name + ">>" + gid); return !Fails; }
            public void Dispose() { }
            /// <summary>
            /// The event is raised without a null check, so it needs a subscriber.
            /// </summary>
            public void Connect(Guid pid) { ConnectivityStateChanged(this, new ConnectivityChangeEventArgs(pid, NetworkState.Connected)); }
        }

        /// <summary>
        /// The handler records every message it is offered, whether it takes it or not.
        /// </summary>
        class Handler : INetMessageHandler
        {
            public List<Guid> Got = new List<Guid>();
            bool _takes;
            public Handler(bool takes) { _takes = takes; }
            public bool TryHandle(ConnectionContext ctxt, AMessageHeader head, byte[] msg) { Got.Add(head.MessageID); return _takes; }
        }

        static AMessageHeader From(Guid pid, Guid mid) { return new AMessageHeader(mid, pid, Guid.Empty, Guid.Empty); }

        static void Route()
        {
            Guid peer = Guid.NewGuid(), stranger = Guid.NewGuid(), m1 = Guid.NewGuid(), m2 = Guid.NewGuid();
            // Only this peer is monitored; the stranger is unknown.
            PeerMonitor.MonitorPeer(peer);
            var tcp = new Net("tcp", 1, NetworkUsage.Default);
            var declining = new Handler(false);
            var taking = new Handler(true);
            var late = new Handler(true);
            NetworksManager nm = NetworksManager.Instance;
            nm.RegisterNetworkHandler(tcp);
            nm.RegisterMessageHandler(declining);
            nm.RegisterMessageHandler(taking);
            nm.RegisterMessageHandler(late);
            nm.HandleMessage(tcp, From(peer, m1), new byte[12]);
            nm.HandleMessage(tcp, From(stranger, m2), new byte[12]);
            // The fake transports ignore the message, so null is enough.
            bool toPeer = nm.SendToPeer(peer, null), toStranger = nm.SendToPeer(stranger, null);
            FreshDomain.Result((declining.Got.Count + taking.Got.Count + late.Got.Count) + "|" + (taking.Got[0] == m1)
                + "|" + string.Join(",", tcp.Sent).Replace(peer.ToString(), "peer") + "|" + toPeer + "|" + toStranger);
        }

        /// <summary>
        /// The count of 2 means m1 reached the declining and then the taking handler, never the
        /// late one, and m2 reached none.
        /// </summary>
        [Fact]
        public void Message_FromKnownPeer_GoesToFirstHandlerTakingIt_AndReplyRoutesBack()
        {
            // the stranger's message is dropped and no route to it exists
            Assert.Equal("2|True|tcp>peer|True|False", FreshDomain.Run(Route));
        }

        static void RouteRules()
        {
            Guid peer = Guid.NewGuid(), group = Guid.NewGuid(), other = Guid.NewGuid();
            PeerMonitor.MonitorPeer(peer);
            PeerMonitor.CreateGroupLinks(group, new[] { peer });
            var relay = new Net("relay", 5, NetworkUsage.Default);
            var lan = new Net("lan", 1, NetworkUsage.Exclusive);
            var audit = new Net("audit", 9, NetworkUsage.Mandatory);
            // The group transport is tried for the group but reports failure.
            var multicast = new Net("mc", 3, NetworkUsage.Default, true) { Fails = true };
            NetworksManager nm = NetworksManager.Instance;
            foreach (Net n in new[] { relay, lan, audit, multicast }) nm.RegisterNetworkHandler(n);
            // the peer's transports are tried in the order they reached it: lan, relay, audit
            nm.HandleMessage(lan, From(peer, Guid.NewGuid()), new byte[12]);
            foreach (Net n in new[] { relay, audit }) n.Connect(peer);
            var sent = new List<string>();
            nm.SendToPeer(peer, null);
            // the group transport fails: the message goes to each member in turn
            nm.SendToGroup(group, Guid.Empty, null);
            foreach (Net n in new[] { lan, multicast, relay, audit }) sent.Add(string.Join(",", n.Sent));
            FreshDomain.Result(string.Join(";", sent).Replace(peer.ToString(), "peer").Replace(group.ToString(), "group"));
        }

        [Fact]
        public void Routing_ExclusiveTransportSkipsDefaultsButNotMandatory_GroupFallsBackToMembers()
        {
            // lan sends twice: once direct, once as the group member. mc is tried once. relay
            // never sends because lan is exclusive. The mandatory audit transport sends on both
            // occasions.
            Assert.Equal("lan>peer,lan>peer;mc>>group;;audit>peer,audit>peer", FreshDomain.Run(RouteRules));
        }
    }
}
