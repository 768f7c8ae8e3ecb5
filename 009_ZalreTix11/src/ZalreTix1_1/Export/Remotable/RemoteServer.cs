/*
 * Hosts .NET Remoting over an IPC channel so that another process can reach this application's
 * objects. Start must run first: it stores the container, replaces any channel named "ipc",
 * registers a new IpcChannel and publishes a RemoteUICommand. RegisterRemoteFactory then builds a
 * RemoteFactory with the stored container, which is still null if Start has not run, and publishes
 * it under the URI "RemoteFactory". Stop unregisters the channel that Start created.
 */
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using SEInterfaces;



namespace ZalreTix1_1.Export.Remotable
{
    public class RemoteServer
    {
        private RemoteFactory remoteFactory;
		public IRemoteFactory RemoteFactory { get { return remoteFactory; } }

		public void RegisterRemoteFactory()
		{
			Trace.WriteLine("[REMOTING] Register remote factory ...");
			remoteFactory = new RemoteFactory(m_container);

			// Marshal publishes this one instance as a well-known object, so every client that
			// connects to the "RemoteFactory" URI shares it.
			RemotingServices.Marshal(remoteFactory, "RemoteFactory");
			Trace.WriteLine("[REMOTING] Endregister factory");
		}

        /// <summary>
        /// Start remoting server who provide objects references to UI for remoting call 
        /// </summary>
        public void Start(Control container)
        {
            Trace.WriteLine("[REMOTING] STARTING remote server ...");
			m_container = container;

            // the object remoting needs a channel
            IChannel chan = ChannelServices.GetChannel("ipc");
            if (chan != null)
                ChannelServices.UnregisterChannel(chan);

            // ipcChannel for .NET remoting
            Hashtable prop = new Hashtable();
            prop["portName"] = "SEIPCChannel";
            prop["exclusiveAddressUse"] = false;

            //// create and initialize a sinkprovider
            BinaryServerFormatterSinkProvider p = new BinaryServerFormatterSinkProvider();
            // Low is the stricter of the two filter levels and limits which types the binary
            // formatter deserializes from incoming calls.
            p.TypeFilterLevel = TypeFilterLevel.Low;

            // The null argument means no client sink provider is given, and p supplies the
            // server-side formatter.
            ipcCh = new IpcChannel(prop, null, p);
            ChannelServices.RegisterChannel(ipcCh, false);

			m_remoteUICommand = new RemoteUICommand();
			RemotingServices.Marshal(m_remoteUICommand, "RemoteUICommand");
            Trace.WriteLine("[REMOTING] remote started ...");
        }

        public void Stop()
        {
            Trace.WriteLine("[REMOTING] STOPPING remote server ...");
			// The null check lets Stop run before Start without throwing.
			if(ipcCh != null)
				ChannelServices.UnregisterChannel(ipcCh);
            Trace.WriteLine("[REMOTING] remote server stopped");
        }

        IChannel ipcCh = null;
		private RemoteUICommand m_remoteUICommand;
		private Control m_container;
    }
}
