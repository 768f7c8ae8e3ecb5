using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using ZalreTix.Common.Plugin;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using Xunit;

namespace ZalreTix.Tests
{
    public class P014MailTests
    {
        /// <summary>The server as the plug-in sees it: its local peer and its listener list.</summary>
        private class ServerProxy : RealProxy
        {
            internal XPeer Local = new XPeer(Guid.NewGuid()) { Name = "me" };
            internal readonly List<IEventListener> Listeners = new List<IEventListener>();

            internal ServerProxy(Type type) : base(type) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object ret = null;
                switch (call.MethodName)
                {
                    case "get_PeerService": ret = new ServerProxy(typeof(IXPeerService)) { Local = Local }.GetTransparentProxy(); break;
                    case "GetLocalPeer": ret = Local; break;
                    case "RegisterEventListener": Listeners.Add((IEventListener)call.Args[0]); break;
                    case "UnregisterEventListener": Listeners.Remove((IEventListener)call.Args[0]); break;
                }
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>An SMTP server on 127.0.0.1 that keeps the one mail it receives.</summary>
        private static TcpListener SmtpSink(Action<string> received)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    writer.WriteLine("220 sink");
                    var data = new StringBuilder();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.StartsWith("DATA")) { writer.WriteLine("354 go"); while ((line = reader.ReadLine()) != "." && line != null) data.AppendLine(line); writer.WriteLine("250 ok"); received(data.ToString()); }
                        else if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                        else writer.WriteLine("250 ok");
                    }
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void Digest_OfOtherPeersDocuments_IsMailedWhenThePluginUnloads()
        {
            string mail = null;
            var done = new ManualResetEvent(false);
            TcpListener sink = SmtpSink(m => { mail = m; done.Set(); });

            var server = new ServerProxy(typeof(RemoteServer));
            Type type = Assembly.LoadFrom(Path.Combine(ProgramRunner.OutDir, "Server", "Plugins", "ZalreTix.Mail.dll")).GetType("ZalreTix.Mail.MailerPlugin");
            var plugin = (IPlugin)Activator.CreateInstance(type);
            var settings = (Com.EltaNex.Common.Configuration.IInitializable)plugin;
            plugin.Init((RemoteServer)server.GetTransparentProxy());
            settings.SetValue("Server", "127.0.0.1:" + ((IPEndPoint)sink.LocalEndpoint).Port);
            settings.SetValue("Email", "me@example.test");
            settings.SetValue("Enable", "true");
            plugin.Load();
            Assert.Same(plugin, server.Listeners[0]);

            var other = new XPeer(Guid.NewGuid()) { Name = "Bob" };
            var doc = new XDocument(Guid.NewGuid()) { Name = "Report.txt", SEFullPath = "Team/Report.txt", DateUpdate = DateTime.UtcNow };
            plugin.OnEventRaised(EventType.DocumentCreated, new XDocumentEventArgs(null, doc, other, ""));
            var mine = new XDocument(Guid.NewGuid()) { Name = "Mine.txt", DateUpdate = DateTime.UtcNow };
            plugin.OnEventRaised(EventType.DocumentCreated, new XDocumentEventArgs(null, mine, server.Local, ""));
            Assert.Null(mail);

            plugin.Unload();
            Assert.True(done.WaitOne(10000));
            Assert.Contains("Report.txt", mail);
            Assert.Contains("Bob", mail);
            Assert.Contains("Team/Report.txt", mail);
            Assert.DoesNotContain("Mine.txt", mail);
            Assert.Empty(server.Listeners);
        }
    }
}
