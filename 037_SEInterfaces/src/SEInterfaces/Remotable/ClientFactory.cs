/*
 * Sets up .NET Remoting for a client process. InitRemoting registers a channel under a port name
 * that is random for each process, and publishes RemoteEventBroadCaster as a singleton at that
 * endpoint. BroadCasterURL reports that endpoint's address so a server can call back into the
 * client. RemoteFactory separately returns a proxy to the server's factory at a fixed address.
 * InitRemoting must run before the URL is handed out, because the endpoint exists only once the
 * channel and service are registered.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace SEInterfaces.Remotable
{
    public static class ClientFactory
    {
        /// <summary>
        /// Holds the channel created by the most recent InitRemoting call.
        /// </summary>
        private static IChannel chnl;

        private static readonly string ChannelName = "ipc";

        /// <summary>
        /// Generated once, when the static fields initialize, so repeated InitRemoting calls keep
        /// the same BroadCasterURL, while separate client processes get different pipe names.
        /// </summary>
        private static readonly string portName = Guid.NewGuid().ToString();

        public static string BroadCasterURL
        {
            get
            {
                string url = string.Format("ipc://{0}/RemoteEventBroadCaster", portName);
                return url;
            }
        }

        public static void InitRemoting()
        {
            // The IpcChannel built below sets no "name" property, so it takes the default name
            // "ipc"; unregistering any earlier one first lets InitRemoting run more than once
            // without RegisterChannel rejecting a duplicate name.
            IChannel existingChnl = ChannelServices.GetChannel(ChannelName);
            if (existingChnl != null)
            {
                ChannelServices.UnregisterChannel(existingChnl);
            }
            if (ChannelName == "tcp")
            {
                chnl = new TcpChannel(0);
            }
            else if (ChannelName == "ipc")
            {
                Hashtable props = new Hashtable();
                props["portName"] = portName;
                props["exclusiveAddressUse"] = false;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                // Passing null for the client provider keeps the default client sinks, while
                // incoming calls use the binary formatter configured above.
                chnl = new IpcChannel(props, null, serverProvider);
            }
            else throw new Exception("Not supported remoting channel");
            // Any exception from RegisterChannel is discarded, and the well-known service is
            // registered whether or not the channel registration succeeded.
            try
            {
                ChannelServices.RegisterChannel(chnl, false);
            }
            catch { }
            // Singleton mode means one RemoteEventBroadCaster instance answers every call to this
            // URI for as long as its lease lasts.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteEventBroadCaster),
                       "RemoteEventBroadCaster", WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Activator.GetObject only builds a proxy without contacting the server, so an unreachable
        /// server shows up at the first member call, not here.
        /// </summary>
        public static IRemoteFactory RemoteFactory()
        {
            IRemoteFactory remote;
            if (ChannelName == "ipc")
            {
                remote = (IRemoteFactory)Activator.GetObject(typeof(IRemoteFactory), "ipc://SEIPCChannel/RemoteFactory");
            }
            else if (ChannelName == "tcp")
            {
                remote = (IRemoteFactory)Activator.GetObject(typeof(IRemoteFactory), "tcp://localhost:1234/RemoteFactory");
            }
            else throw new Exception("Not supported remoting channel");
            return remote;
        }
    }
}
