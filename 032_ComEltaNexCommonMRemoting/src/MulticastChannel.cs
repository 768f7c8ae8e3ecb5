/*
 * Acts as a .NET Remoting channel that carries method calls to a multicast group and runs calls
 * arriving from it. As a sender it turns URLs of its own scheme into message sinks aimed at a
 * group's URI. As the processor for multicast remoting messages, it keeps partly received messages
 * in a dictionary keyed by message id. When a message is complete, it deserializes the method call
 * and checks that the target URI is a registered well-known service. It then rebinds the call to
 * the server type, sets the thread's message header and dispatches the call synchronously.
 * Listening is only a flag switched by StartListening and StopListening.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using SE = Com.EltaNex.Common;
using System.Runtime.Serialization.Formatters;
using Com.EltaNex.Common.Serialization;

namespace Com.EltaNex.Common.MRemoting
{
    public sealed class MulticastChannel : AMPoint, MessageProcessor.ISpecificMessageProcessor, IChannelSender, IChannelReceiver
	{
		/// <summary>
		/// Set by StartListening and cleared by StopListening; ChannelData reads it to start
		/// listening lazily.
		/// </summary>
		private bool m_listening;

        private readonly MessageProcessor.IMessageProcessorService m_mps;
        /// <summary>
        /// Messages still being received, keyed by message id; every access locks the dictionary
        /// itself, so header arrivals and closes on other threads see a consistent set.
        /// </summary>
        private readonly Dictionary<System.Guid, MessageProcessor.MMessageWrapper> m_pending_messages_list;

        #region Assert member

        /// <summary>
        /// Throws InvalidOperationException if either readonly field is null; the constructor
        /// assigns both, so this guards only against a failed construction.
        /// </summary>
        public void AssertState()
        {
            if (m_mps == null) throw new InvalidOperationException(SE.Localization.LocalizedString.Get("uninitialized_smp"));
            if (m_pending_messages_list == null) throw new InvalidOperationException(SE.Localization.LocalizedString.Get("uninitialized_object"));
        }
        #endregion

        /// <summary>
        /// Never reassigned, so GetUrlsForUri builds URLs from an empty prefix: for objectURI "Obj"
        /// it returns "/Obj".
        /// </summary>
        private readonly string m_uri = string.Empty;

        public MulticastChannel(MessageProcessor.IMessageProcessorInteract interact, Network.NetworkChannel channel)
		{
            SE.ToolBox.Assert.Argument(interact, "interact");
			// The service comes from a singleton keyed on the interact and network channel, so
			// several channels built on them share one service.
			m_mps = MessageProcessor.MessageProcessorServiceSingleton.Get(interact, channel);

            // Registers only when no processor for this category exists yet; a second
            // MulticastChannel on the same service receives no incoming messages.
            if (m_mps.FindMessageProcessor(SE.Global.CausalEventCategory.MulticastRemotingMessage) == null)
                        m_mps.RegisterMessageProcessor(this);

			m_pending_messages_list = new Dictionary<Guid, MessageProcessor.MMessageWrapper>();

			m_listening = false;
		}

        #region Attributes

        MessageProcessor.IMessageProcessorService MessageProcessor.ISpecificMessageProcessor.Service
        {
            get { return m_mps; }
            // The assigned value is discarded; the service stays the one fetched in the
            // constructor.
            set { return; }
        }

		SE.Global.CausalEventCategory MessageProcessor.ISpecificMessageProcessor.Category
		{
            get { return SE.Global.CausalEventCategory.MulticastRemotingMessage; }
		}

		string MessageProcessor.ISpecificMessageProcessor.Description
		{
			get { return "This processor receives and process message from the MBone for the multicast remoting channel"; }
		}

		string MessageProcessor.ISpecificMessageProcessor.Name
		{
			get { return "MRemotingMessageProcessor"; }
        }
        #endregion

		#region IChannelSender
		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			// A URL of another scheme is left to the other channels.
			if (url == null || !url.StartsWith(((IChannel)this).ChannelName + "://", StringComparison.OrdinalIgnoreCase))
			{
				objectURI = null;
				return null;
			}

			// Runs only for URLs of this channel's scheme, so other schemes never trip the state
			// check.
			AssertState();

			// The sink and the returned object URI both use the group's URI parsed from the URL.
			MGroup g = MGroup.Parse(url);
			objectURI = g.Uri;

            MMessageSink sink = new MMessageSink(g.Uri, this);
			return sink;
		}
		#endregion

		#region IChannelReceiver

		public void StartListening(object data)
		{
			Console.Out.WriteLine("Start Listening...");
			m_listening = true;
		}

		public object ChannelData
		{
			get
			{
				// The first read starts listening; returning null means the channel publishes no
				// channel data.
				if (!m_listening) StartListening(null);
				return null;
			}
		}

		public void StopListening(object data)
		{
			Console.Out.WriteLine("Close Listening...");
			m_listening = false;
		}

		public string[] GetUrlsForUri(string objectURI)
		{
			string[] urls = new string[1];
			urls[0] = m_uri + "/" + objectURI;
			return urls;
		}
		#endregion

		#region IMockupMessageProcessor

        /// <summary>
        /// Called by the message processor service with a complete message of this category. It
        /// deserializes the call, checks the target, rebinds it if needed and dispatches it. Every
        /// failure is logged here and never thrown back to the service.
        /// </summary>
        void MessageProcessor.ISpecificMessageProcessor.Process(Network.MessageHeader mh, Network.IMMessage msg)
		{
			SE.ToolBox.Assert.Argument(msg, "msg");
			SE.ToolBox.Assert.True(msg.Category == SE.Global.CausalEventCategory.MulticastRemotingMessage);

            try
            {
                MessageProcessor.MMessageWrapper mw = (MessageProcessor.MMessageWrapper)msg;

                SE.ToolBox.Assert.IsValid(mw);

                IMethodCallMessage m;
                // Locking the wrapper keeps other users of it off its stream while the position is
                // moved, read and restored.
                lock (mw)
                {
                    Stream s = mw.InnerStream;

                    long oldPos = s.Position;

                        try
                        {
                            // Deserialize msg, with the low filter of a remoting server channel: the
                            // arguments come by value, no object by reference nor delegate
                            s.Seek(0, SeekOrigin.Begin);
                            m = (IMethodCallMessage)Serialization.SerializationHelper.DeserializeObject(s, TypeFilterLevel.Low);
                        }
                        finally
                        {
                            // restore s position
                            s.Seek(oldPos, SeekOrigin.Begin);
                        }
                }

                SE.ToolBox.Assert.IsValid(m);
                
                // Only an object published for the group (MRemotingManagement.RegisterSkeleton) takes the
                // call, none that this process publishes to its own clients (RemotingServices.Marshal)
                if (Array.Find(System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownServiceTypes(),
                    e => e.ObjectUri == (string)m.Properties["SE_Uri"]) == null)
                    throw new System.Runtime.Remoting.RemotingException("no_multicast_object " + m.Properties["SE_Uri"]);

                // Restore the target object URI for dispatching
                m.Properties["__Uri"] = m.Properties["SE_Uri"];
                // Mono resolves a call's method on deserializing, on the sender's proxy type; the object
                // at the URI is another type (VirtualSpaceServerSide for VirtualSpaceRemotingProxy): the
                // call is resolved again on it, by name and signature
                Type st = System.Runtime.Remoting.RemotingServices.GetServerTypeForUri((string)m.Properties["SE_Uri"]);
                // Rebuilt only when the server type is known and differs from the type the call
                // was resolved on; a call already bound to the server type is dispatched as is.
                if (st != null && m.MethodBase != null && m.MethodBase.DeclaringType != st)
                {
                    MethodCall mc = new MethodCall(new Header[] { new Header("__Uri", m.Properties["SE_Uri"]),
                        new Header("__TypeName", st.AssemblyQualifiedName), new Header("__MethodName", m.MethodName),
                        new Header("__MethodSignature", m.MethodSignature), new Header("__Args", m.Args) });
                    // The new MethodCall lacks this property, and SetHeader below casts it to
                    // DateTime, so it must be copied.
                    mc.Properties["local_time"] = m.Properties["local_time"];
                    m = mc;
                }

                Console.Out.WriteLine(" [{0}] MChannel message process: {1} \n", mh.MessageID, m.MethodName);

                // Set thread message header
                Global.ThreadMessageHeader.SetHeader(mh.MessageID, mh.ToGroupID, mh.FromPeerID, mh.ToPeerID, (DateTime)m.Properties["local_time"]);

                // Blocks until the target method returns, so messages handled on this thread run
                // one call at a time.
                IMessage r = ChannelServices.SyncDispatchMessage(m);

                if (r != null)
                {
                    IMethodReturnMessage rCall = (IMethodReturnMessage)r;
                    // An exception thrown by the target comes back inside the return message;
                    // rethrowing it sends it to the catch below for logging.
                    if (rCall.Exception != null)
                        throw new Exception("error_in_processing", rCall.Exception);
                }
            }
            catch (Exception ex)
            {
				// Also catches invalid casts and failed asserts, for example a non-MMessageWrapper
				// message.
				Console.Error.WriteLine("{0} during processing Msg[{1}]:\n{2}\n\t{3}", ex.GetType().FullName, msg.Id, ex.Message, ex.StackTrace);
			}
		}

        void MessageProcessor.ISpecificMessageProcessor.Send(Network.MessageHeader mh, Network.IMMessage msg)
		{
			SE.ToolBox.Assert.Argument(msg, "msg");

			// Outgoing messages go straight to the shared service, with no local queuing.
			m_mps.Send(mh, msg);
		}

        /// <summary>
        /// The first header for an id creates a wrapper sized by the header's length; later headers
        /// with that id get the same wrapper. The lock makes the check and the add one step, so two
        /// threads cannot create two wrappers for one id.
        /// </summary>
        public Network.IMMessage FindOrCreateMessage(Network.MessageHeader mh)
		{
			lock (m_pending_messages_list)
			{
				if (!m_pending_messages_list.ContainsKey(mh.MessageID))
				{
					MessageProcessor.MMessageWrapper msg = new MessageProcessor.MMessageWrapper(mh.MessageID, mh.Type, mh.Length);
					m_pending_messages_list.Add(mh.MessageID, msg);
				}
				return m_pending_messages_list[mh.MessageID];
			}
		}

        /// <summary>
        /// Returns null for an id that was never created or was already removed.
        /// </summary>
        public Network.IMMessage FindMessage(Guid id)
		{
			lock (m_pending_messages_list)
			{
				if (m_pending_messages_list.ContainsKey(id))
					return m_pending_messages_list[id];
				return null;
			}
		}

		/// <summary>
		/// Removing an unknown id does nothing; the wrapper is dropped without being closed, unlike
		/// in LostMessage and UnregisterMessage.
		/// </summary>
		public void CloseMessage(Guid id)
		{
			lock (m_pending_messages_list)
			{
				m_pending_messages_list.Remove(id);
			}
        }

        /// <summary>
        /// Removes, closes and unregisters the message with the incoming directory path, all under
        /// the dictionary lock; the message is closed even when it was not pending.
        /// </summary>
        public void UnregisterMessage(Network.IMMessage msg)
		{
			SE.ToolBox.Assert.IsValid(msg, "invalid_message");
			lock (m_pending_messages_list)
			{
                if (m_pending_messages_list.ContainsKey(msg.Id))
					m_pending_messages_list.Remove(msg.Id);

				msg.Close();
				Global.UnregisterHelper.Unregister(Global.Data.IncomingDirectoryPath, msg.Id);
			}
		}

		/// <summary>
		/// Unknown ids are ignored; the wrapper is removed under the lock but closed after
		/// releasing it.
		/// </summary>
		public void LostMessage(Guid id)
		{
            Network.IMMessage msg;
			lock (m_pending_messages_list)
			{
				if (!m_pending_messages_list.ContainsKey(id))
					return;

                msg = m_pending_messages_list[id];
				m_pending_messages_list.Remove(id);
			}
			msg.Close();
		}

		public void SerializeMessageHeader(Guid id)
		{ }

		#endregion

		/// <summary>
		/// Only writes a trace line in debug mode; the listening flag and pending messages are left
		/// as they are.
		/// </summary>
		public void Close()
		{
			Trace.WriteLineIf(Global.Data.DebugMode, "MulticastChannel stopped");
		}
    }
}
