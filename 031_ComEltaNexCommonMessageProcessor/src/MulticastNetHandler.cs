/*
 * Bridges a multicast NetworkChannel into NetworksManager. The constructor creates the channel and
 * gets the shared message processor service for it. If no processor is registered yet for
 * multicast messages, it registers this object, and the service then uses the wrapper methods
 * below to find, create and close per-message wrappers keyed by message id. Process deserializes
 * the remoting call a wrapper carries, accepts one method of one interface, and repacks the call's
 * arguments plus a hash into a flat byte packet for NetworksManager. Init must run before Start,
 * since it restores saved channel state and initializes the channel.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using Com.DrareNor.Network;
using Com.DrareNor.Network.Message;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using Com.EltaNex.Common.Configuration;

namespace Com.EltaNex.Common.MessageProcessor
{
    public partial class MulticastNetHandler : INetworkHandler, IDisposable, ISpecificMessageProcessor
    {
        /// <summary>
        /// Wrappers of incoming messages, keyed by message id; every access below takes a lock on
        /// this dictionary itself.
        /// </summary>
        private readonly Dictionary<Guid, MMessageWrapper> m_pending_messages_list = new Dictionary<Guid, MMessageWrapper>();

        private readonly IMessageProcessorService m_mps;
        private readonly NetworkChannel m_nc;

        public MulticastNetHandler(IMessageProcessorInteract interact)
        {
            m_nc = new NetworkChannel(false);
            // The service comes from a singleton, so only the first handler constructed registers
            // itself for the multicast category; later ones share the service without registering.
            m_mps = MessageProcessorServiceSingleton.Get(interact, m_nc);
            if (m_mps.FindMessageProcessor(CausalEventCategory.MulticastMessage) == null)
                m_mps.RegisterMessageProcessor(this);
        }

        #region INetworkHandler Members

        public event EventHandler<ConnectivityChangeEventArgs> ConnectivityStateChanged;

        public string Type
        {
            get { return "multicast"; }
        }

        public bool HandleGroupSending
        {
            get { return true; }
        }

        public NetworkUsage NetworkUsage
        {
            get { return NetworkUsage.Limited; }
        }

        public int Priority
        {
            get { return 40; }
        }

        public void Init()
        {
            // Saved state is loaded into the channel before m_nc.Init, so initialization runs on
            // the restored values.
            Initializer.LoadState((IInitializable)m_nc);
            m_nc.Init();
        }

        public void Start()
        {
			Console.Out.WriteLine("(!)> MCNetHndl Start");
            m_nc.Start();
        }

        public void Stop()
        {
			Console.Out.WriteLine("(!)> MCNetHndl Stop");
        }

        public bool TryConnectPeer(Guid pid)
        {
            // Always returns false; connection state is instead read from PeerMonitor in
            // IsConnected.
            return false;
        }

        public bool IsConnected(Guid pid)
        {
            // Reports the PeerMonitor state for the local network type, not anything held by the
            // channel.
            return PeerMonitor.IsConnected(pid, NetworkType.Local);
        }

        public void Resume()
        {
            throw new NotSupportedException();
        }

        public bool CanResume
        {
            get { return false; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Closes the shared service obtained in the constructor; m_nc itself is not disposed
            // here.
            if (m_mps != null)
                m_mps.Close();
        }

        #endregion

		public void AssertState()
		{
		}

        /// <summary>
        /// Process a message received from the mbone by the multicast networking channel. This methode is called by 
        /// the listen thread who handles incoming packets.
        /// </summary>
        /// <param name="mh">Msg Header received from netowrking channel</param>
        /// <param name="msg">Msg received from the (multicast) networking channel.</param>
        public void Process(MessageHeader mh, IMMessage msg)
        {
            Assert.Argument(msg, "msg");
            Assert.True(msg.Category == CausalEventCategory.MulticastMessage);

            try
            {
                MMessageWrapper MsgW = (MMessageWrapper)msg;
                Assert.IsValid(MsgW);
                IMethodCallMessage methodCall;
                Stream s;
                // Locking the wrapper keeps other users of it off the inner stream while its
                // position is moved; the finally block puts the position back where it was.
                lock (MsgW)
                {
                    s = MsgW.InnerStream;
                    long l = s.Position;
                    try
                    {
                        // Deserialization always starts at byte 0, whatever the current read or
                        // write position.
                        s.Seek(0, SeekOrigin.Begin);
                        // the low filter of a remoting server channel: the arguments by value, no
                        // object by reference nor delegate
                        methodCall = (IMethodCallMessage)SerializationHelper.DeserializeObject(s, TypeFilterLevel.Low);
                    }
                    finally
                    {
                        s.Seek(l, SeekOrigin.Begin);
                    }
                }
                // A null result is logged with the sender's IP address and port, and the message
                // is dropped.
                if (methodCall == null)
                {
                    Console.Error.WriteLine("!> Invalid Msg[{0}] from {1}:{2}", msg.Id, new IPAddress(mh.FromIP), mh.FromPort);
                    return;
                }

                // Only InvokeMethod declared on the IVirtualSpaceRemotingMethods interface,
                // matched by name strings, is forwarded; any other call is logged and dropped.
                if (methodCall.MethodName != "InvokeMethod" ||
                    methodCall.MethodBase.DeclaringType.FullName != "Com.EltaNex.Common.VirtualSpaceService.IVirtualSpaceRemotingMethods")
                {
                    Console.Error.WriteLine("!> Invalid Invoke[{0}] from {1}:{2}", methodCall.MethodName, new IPAddress(mh.FromIP), mh.FromPort);
                    return;
                }
				System.Console.Out.WriteLine(" [{0}] MCNetHandler message process: {1} \n", mh.MessageID, methodCall.MethodName);

                var payload = new MemoryStream();
                byte[] message;
                try
                {
                    // Argument 4 is serialized again on its own to form the payload. Arguments 1
                    // and 2 are later cast to Guid and argument 3 to int, so a call with other
                    // types throws and ends in the catch below.
                    SerializationHelper.SerializeObject(payload, methodCall.InArgs[4]);
                    message = payload.ToArray();
                }
                finally { if (payload != null) payload.Dispose(); }

                // The hash of the payload from the crypto manager is appended after the payload.
                byte[] hash = AbstractCryptoManager.GetManager().ComputeHash(message);

                // 113 fixed bytes: a marker at 0, four header Guids at 1..64, timestamp ticks at
                // 65..72, two argument Guids at 73..104, the int argument at 105..108 and the
                // payload length at 109..112. Example: a 200-byte payload with a 32-byte hash
                // gives 345 bytes, with the hash at offset 313.
                int length = 113 + message.Length + hash.Length;
                byte[] packet = new byte[length];

                packet[0] = 128;
                Array.Copy(mh.MessageID.ToByteArray(), 0, packet, 1, 16);
                Array.Copy(mh.ToGroupID.ToByteArray(), 0, packet, 17, 16);
                Array.Copy(mh.FromPeerID.ToByteArray(), 0, packet, 33, 16);
                Array.Copy(mh.ToPeerID.ToByteArray(), 0, packet, 49, 16);
				// Ticks come from TimeManager.Now. This value and the two ints at 105 and 109 use
				// BitConverter's machine byte order.
				Array.Copy(BitConverter.GetBytes(TimeManager.Now.Ticks), 0, packet, 65, 8);
                Array.Copy(((Guid)methodCall.InArgs[1]).ToByteArray(), 0, packet, 73, 16);
                Array.Copy(((Guid)methodCall.InArgs[2]).ToByteArray(), 0, packet, 89, 16);
                Array.Copy(BitConverter.GetBytes((int)methodCall.InArgs[3]), 0, packet, 105, 4);
                Array.Copy(BitConverter.GetBytes(message.Length), 0, packet, 109, 4);
                Array.Copy(message, 0, packet, 113, message.Length);
                Array.Copy(hash, 0, packet, 113 + message.Length, hash.Length);

                // The forwarded header carries the message id, sender, recipient peer and group
                // taken from the received header.
                AMessageHeader header = new AMessageHeader(mh.MessageID, mh.FromPeerID, mh.ToPeerID, mh.ToGroupID);
                NetworksManager.Instance.HandleMessage(this, header, packet);
            }
            catch (Exception e)
            {
                // Any exception, including a failed cast or a short InArgs array, is logged with
                // the stack trace and swallowed, so the calling thread carries on.
                Console.Error.WriteLine("!>{0} during processing Msg[{1}]:\n{2}\n\t{3}", e.GetType().FullName, msg.Id, e.Message, e.StackTrace);
            }
        }

        #region IMessageProcssor Members

        public void Send(MessageHeader mh, IMMessage msg)
        {
            Assert.Argument(msg, "msg");
            m_mps.Send(mh, msg);
        }

        #endregion

        #region ISpecificMessageProcssor Members

        IMessageProcessorService ISpecificMessageProcessor.Service
        {
            get
            {
                return m_mps;
            }
            // Assigned values are ignored; the service stays the one set in the constructor.
            set
            {
            }
        }

        CausalEventCategory ISpecificMessageProcessor.Category
        {
            get
            {
                return CausalEventCategory.MulticastMessage;
            }
        }

        string ISpecificMessageProcessor.Description
        {
            get
            {
                return "This processor receives and process message from the MBone for the multicast remoting channel";
            }
        }

        string ISpecificMessageProcessor.Name
        {
            get
            {
                return "MulticastNetworkHandler";
            }
        }

        public IMMessage FindOrCreateMessage(MessageHeader mh)
        {
            lock (m_pending_messages_list)
            {
                // The first header seen for an id creates a wrapper sized by mh.Length; later
                // headers with the same id get the same wrapper back.
                if (!m_pending_messages_list.ContainsKey(mh.MessageID))
                {
                    MMessageWrapper msg = new MMessageWrapper(mh.MessageID, mh.Type, mh.Length);
                    m_pending_messages_list.Add(mh.MessageID, msg);
                }
                return m_pending_messages_list[mh.MessageID];
            }
        }

        public IMMessage FindMessage(Guid id)
        {
            lock (m_pending_messages_list)
            {
                // Unknown ids give null rather than creating a wrapper.
                if (m_pending_messages_list.ContainsKey(id))
                    return m_pending_messages_list[id];
                else
                    return null;
            }
        }

        public void CloseMessage(Guid id)
        {
            lock (m_pending_messages_list)
            {
                // Removes the entry only; unlike LostMessage and UnregisterMessage, the message is
                // not closed here. A missing id has no effect.
                m_pending_messages_list.Remove(id);
            }
        }

        public void UnregisterMessage(IMMessage msg)
        {
            Assert.IsValid(msg, "invalid_message");
            lock (m_pending_messages_list)
            {
                // The message is closed and unregistered from the incoming directory even when its
                // id was not in the dictionary.
                if (m_pending_messages_list.ContainsKey(msg.Id))
                    m_pending_messages_list.Remove(msg.Id);

                msg.Close();
                UnregisterHelper.Unregister(Data.IncomingDirectoryPath, msg.Id);
            }
        }

        public void LostMessage(Guid id)
        {
            IMMessage m;
            lock (m_pending_messages_list)
            {
                // Unknown ids return without effect. A known entry is removed under the lock, and
                // Close runs after the lock is released.
                if (!m_pending_messages_list.ContainsKey(id))
                    return;
                m = m_pending_messages_list[id];
                m_pending_messages_list.Remove(id);
            }
            m.Close();
        }

        public void SerializeMessageHeader(Guid id)
        {
        }

        public void Close()
        {
            // Writes a trace line only when Data.DebugMode is true.
            System.Diagnostics.Trace.WriteLineIf(Data.DebugMode, ((ISpecificMessageProcessor)this).Name + " stopped");
        }

        #endregion
    }
}
