using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;

namespace ZalreTix.Remote.EndPoint
{
    using ZalreTix.Remote.Server;

    /// <summary>
    /// Creates the end points of one communication protocol: the server publishes through one,
    /// the clients connect through the other.
    /// </summary>
    public abstract class EndPointFactory
    {
        /// <summary>
        /// Factory of the specified protocol.
        /// </summary>
        public static EndPointFactory CreateFactory(EndPointType type)
        {
            switch (type)
            {
                case EndPointType.Ipc:
                    return new IpcEndPointFactory();
                default:
                    throw new NotSupportedException(type.ToString());
            }
        }

        public abstract IServerEndPoint CreateServerEndPoint();

        public abstract IClientEndPoint CreateClientEndPoint();
    }

    /// <summary>
    /// .NET Remoting over IPC: the server listens on the port SEIPCChannel, so it is reached at
    /// ipc://SEIPCChannel/&lt;url&gt;.
    /// </summary>
    internal class IpcEndPointFactory : EndPointFactory
    {
        internal const string PortName = "SEIPCChannel";

        public override IServerEndPoint CreateServerEndPoint()
        {
            return new IpcServerEndPoint();
        }

        public override IClientEndPoint CreateClientEndPoint()
        {
            return new IpcClientEndPoint();
        }

        /// <summary>
        /// Registers a channel of that port, unless this process has one already: the server's with the
        /// full type filter, so clients' observers and X* objects pass; a client's with the low one (the
        /// server's calls on its observers carry serializable arguments only).
        /// </summary>
        internal static IChannel Register(string portName)
        {
            IChannel channel = ChannelServices.GetChannel("ipc");
            if (channel != null) return channel;

            Hashtable prop = new Hashtable();
            prop["portName"] = portName;
            prop["exclusiveAddressUse"] = false;
            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider();
            provider.TypeFilterLevel = portName == PortName ? TypeFilterLevel.Full : TypeFilterLevel.Low;
            channel = new IpcChannel(prop, new BinaryClientFormatterSinkProvider(), provider);
            ChannelServices.RegisterChannel(channel, false);
            return channel;
        }
    }

    internal class IpcServerEndPoint : IServerEndPoint
    {
        private IChannel channel;

        public void Publish(RemoteServer server, string url)
        {
            Publish((MarshalByRefObject)server, url);
        }

        public void Publish(MarshalByRefObject server, string url)
        {
            if (channel == null) channel = IpcEndPointFactory.Register(IpcEndPointFactory.PortName);
            RemotingServices.Marshal(server, url);
        }

        /// <summary>
        /// The channel stays open until the process ends: UnPublish is called from a client's call
        /// (Stop), and closing the channel under Mono closes that call's connection and ends it there.
        /// </summary>
        public void UnPublish(RemoteServer server)
        {
            RemotingServices.Disconnect(server);
        }
    }

    internal class IpcClientEndPoint : IClientEndPoint
    {
        /// <summary>
        /// The client's channel has a port of its own, so the server can call its observers back.
        /// </summary>
        public RemoteServer Connect(string url)
        {
            IpcEndPointFactory.Register("SE_" + Guid.NewGuid().ToString("N"));
            return (RemoteServer)Activator.GetObject(typeof(RemoteServer), url);
        }
    }
}
