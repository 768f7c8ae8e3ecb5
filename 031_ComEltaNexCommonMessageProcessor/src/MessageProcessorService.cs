/*
 * Decodes incoming multicast packets into message headers and payload fragments, reassembles them,
 * and hands each completed message to the processor registered for its category. It also answers
 * other peers' requests for missing fragments. All state is static and shared: a
 * category-to-processor map and two pending maps keyed by message id, one for sends and one for
 * receives, each also used as its own lock. Init must run before anything else; it builds the maps
 * and starts two guard threads. The receive guard wakes every second to request missing fragments
 * or declare messages lost, and the send guard wakes every 30 seconds to drop finished send
 * entries. Incoming data flows Process, then ProcessFragment or ProcessAskResend, then
 * TryCompleteMessage; Close stops everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Network;
using Delivery = Network.Delivery;

namespace Com.EltaNex.Common.MessageProcessor
{
    internal sealed class MessageProcessorService
    {
        /// <summary>
        /// Used by UnCrypt to decrypt payloads and compute the hash that is compared with the
        /// header.
        /// </summary>
        private static AbstractCryptoManager m_cm = AbstractCryptoManager.GetManager();
        /// <summary>
        /// Once Close sets this, both guard loops exit after their current pass, and Send and
        /// Process return without doing anything.
        /// </summary>
        private static bool m_is_closing = false;

        private static Dictionary<CausalEventCategory, ISpecificMessageProcessor> m_processors_list;
        /// <summary>
        /// Holds entries for messages this peer sent, and for completed multi-fragment messages, so
        /// that Ask requests can be matched against them; the map object is also the lock for its
        /// own access.
        /// </summary>
        private static Dictionary<Guid, PendingEntry> m_message_sending_pending_list;
        /// <summary>
        /// Holds multi-fragment messages still being assembled; the receive guard scans it to
        /// request resends or detect losses.
        /// </summary>
        private static Dictionary<Guid, PendingEntry> m_message_receiving_pending_list;

        private static IMessageInstrumentation m_instrumentation;

        private static Thread m_guard_receive;
        private static Thread m_guard_send;

        private static IMessageProcessorInteract m_interact;
        private static NetworkChannel m_channel;

        /// <summary>
        /// Throws through Assert.State when a field set by Init is missing, for example before Init
        /// has run or after Close has set m_channel to null.
        /// </summary>
        internal static void AssertState()
        {
            Assert.State(m_processors_list, "MessageProcessorService.m_processors_list");
            Assert.State(m_message_sending_pending_list, "m_message_sending_pending_list");
            Assert.State(m_message_receiving_pending_list, "m_message_receiving_pending_list");
            Assert.State(m_guard_send, "m_guard_send");
            Assert.State(m_guard_receive, "m_guard_receive");
            Assert.State(m_channel, "m_channel");
        }
        
        /// <summary>
        /// The maps and interact object are set before the threads are created and started, because
        /// StartGuarding asserts the full state and both thread loops read the maps at once.
        /// </summary>
        internal static void Init(IMessageProcessorInteract interact,
            NetworkChannel channel)
        {
            Assert.Argument(interact, "interact");
            Assert.Argument(channel, "channel");

            m_processors_list = new Dictionary<CausalEventCategory, ISpecificMessageProcessor>();
            m_message_sending_pending_list = new Dictionary<Guid, PendingEntry>();
            m_message_receiving_pending_list = new Dictionary<Guid, PendingEntry>();

            m_interact = interact;
            m_channel = channel;

            m_guard_receive = new Thread(GuardReceiveThreadProcedure);
            m_guard_send = new Thread(GuardSendThreadProcedure);

            StartGuarding();
        }

        /// <summary>
        /// Dictionary.Add throws when a processor is already registered for the same category. The
        /// processor's Service is set to the singleton before the processor becomes visible in the
        /// map.
        /// </summary>
        internal static void RegisterMessageProcessor(ISpecificMessageProcessor mp)
        {
            if (mp == null)
                throw new ArgumentNullException("mp", LocalizedString.Get("invalid_message_processor"));

            AssertState();

            lock (m_processors_list)
            {
                mp.Service = MessageProcessorServiceSingleton.Get();
                m_processors_list.Add(mp.Category, mp);
            }
        }

        internal static void UnregisterMessageProcessor(CausalEventCategory c)
        {
            AssertState();

            lock (m_processors_list)
            {
                m_processors_list.Remove(c);
            }
        }

        /// <summary>
        /// Returns null for a category with no registered processor, and callers treat that as
        /// "ignore".
        /// </summary>
        internal static ISpecificMessageProcessor FindMessageProcessor(CausalEventCategory c)
        {
            lock (m_processors_list)
            {
                if (m_processors_list.ContainsKey(c))
                    return m_processors_list[c];
                return null;
            }
        }

        private static void StartGuarding()
        {
            AssertState();

            Console.Out.WriteLine(" -> Message Processor Guard threads started");

            m_guard_send.Start();
            m_guard_receive.Start();
        }

        /// <summary>
        /// Does nothing if no processor is registered for the category.
        /// </summary>
        internal static void LostMessage(Guid mid, CausalEventCategory category)
        {
            ISpecificMessageProcessor mp = FindMessageProcessor(category);
            if( mp != null )
            {
                mp.LostMessage(mid);
            }
        }

        /// <summary>
        /// Runs until Close, with a one-second pause between passes. Each pass heartbeats every
        /// receive entry, asks for missing fragments when allowed, and reports and removes lost
        /// messages.
        /// </summary>
        private static void GuardReceiveThreadProcedure()
        {
            const short GUARD_RECEIVE_THREAD_IDLE_TIME = 1000;
            bool do_it = true;

            List<IMMessage> msg_tobe_removed_list = new List<IMMessage>();

            while (!m_is_closing)
            {
                // do_it is false only right after an InvalidOperationException, so the retry pass
                // runs at once instead of waiting a second.
                if (do_it)
                    Thread.Sleep(GUARD_RECEIVE_THREAD_IDLE_TIME);
                else
                    do_it = true;

                try
                {
                    lock (m_message_receiving_pending_list)
                    {
                        // Continuing from inside the lock releases it; the next pass then sleeps
                        // again before looking.
                        if (m_message_receiving_pending_list.Count == 0)
                            continue;
                    }

                    // The enumeration runs without the lock. If another thread adds or removes an
                    // entry meanwhile, the enumerator throws InvalidOperationException, which is
                    // caught below and leads to an immediate retry.
                    foreach (PendingEntry e in m_message_receiving_pending_list.Values)
                    {
                        if (e == null) continue;

                        Console.WriteLine("\t\t\t {0} >   Guard for [{1}] lost({2}) | rcv({3}) \n",
                            DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"),
                            e.Message.Id,
                            e.HeatbeatLost,
                            e.HeartbeatReceive);

                        // A lost message is reported to its processor and to instrumentation. It
                        // is queued for removal and receives no heartbeats.
                        if (e.IsMessageLost)
                        {
                            msg_tobe_removed_list.Add(e.Message);

                            ISpecificMessageProcessor mp = FindMessageProcessor(e.Message.Category);
                            if (mp != null)
                                mp.LostMessage(e.Message.Id);
                            if (m_instrumentation != null)
                                m_instrumentation.Lost(e.Message.Id);

                            continue;
                        }

                        // Sends an Ask for the missing fragments, then GoOnReceiveForSmallerTime
                        // adjusts the entry's timing after the request.
                        if (e.CanAskResend)
                        {
                            FindFragmentsForResend(e.Header, e.Message);
                            e.GoOnReceiveForSmallerTime();
                        }

                        // Heartbeats advance for every entry that is not lost, including one that
                        // just asked for a resend.
                        e.BeatReceive();
                        e.BeatLost();
                    }

                    // Removal waits until the enumeration has finished, because changing a
                    // Dictionary during foreach makes the enumerator throw.
                    foreach (IMMessage m in msg_tobe_removed_list)
                    {
                        UnregisterMessageReceive(m);
                    }
                    msg_tobe_removed_list.Clear();
                }
                catch (InvalidOperationException)
                {
                    do_it = false;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception in Guard Receive: ["
                        + e.GetType().FullName + "]" + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Every 30 seconds, drops send entries that report CanRemoveSend or whose message is
        /// disposed, and heartbeats the rest. Unlike the receive guard, it sleeps after each pass
        /// rather than before.
        /// </summary>
        private static void GuardSendThreadProcedure()
        {
            const short GUARD_SEND_THREAD_IDLE_TIME = 30000;
            bool do_it = true;

            List<Guid> msg_tobe_removed_list = new List<Guid>();

            while (!m_is_closing)
            {
                try
                {
                    // The scan and the removals run under the send list lock, so they do not
                    // overlap a concurrent RegisterMessageSend.
                    lock (m_message_sending_pending_list)
                    {
                        foreach (PendingEntry e in m_message_sending_pending_list.Values)
                        {
                            if (e == null) continue;

                            if (e.CanRemoveSend || e.Message.isDisposed)
                                msg_tobe_removed_list.Add(e.Message.Id);
                            else
                                e.BeatSend();
                        }

                        // Ids are removed after the foreach, still inside the lock, because
                        // removing during the enumeration would throw.
                        foreach (Guid g in msg_tobe_removed_list)
                        {
                            m_message_sending_pending_list.Remove(g);
                        }
                    }

                    msg_tobe_removed_list.Clear();
                }
                catch (InvalidOperationException)
                {
                    do_it = false;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception in Guard Send: ["
                        + e.GetType().FullName + "]" + e.Message + "\n" + e.StackTrace);
                }

                // After an InvalidOperationException the sleep is skipped, so the scan is retried
                // at once.
                if (do_it)
                    Thread.Sleep(GUARD_SEND_THREAD_IDLE_TIME);
                else
                    do_it = true;

            }
        }

        #region Message management and decode
        /// <summary>
        /// A null header or message is ignored silently. A message id already present only renews
        /// its entry through GoOnSend, so repeated fragments of one message never add duplicates.
        /// </summary>
        internal static void RegisterMessageSend( MessageHeader h, IMMessage m)
        {
            if( (h == null) || (m == null) )
            {
                return;
            }

            lock (m_message_sending_pending_list)
            {
                if (m_message_sending_pending_list.ContainsKey(m.Id))
                {
                    m_message_sending_pending_list[m.Id].GoOnSend();
                    return;
                }

                m_message_sending_pending_list.Add(m.Id, new PendingEntry(h, m));
            }
        }

        /// <summary>
        /// The entry is removed and the message's send side closed under the lock. The processor's
        /// UnregisterMessage and the instrumentation are then called outside it.
        /// </summary>
        private static void UnregisterMessageSend(IMMessage m)
        {
            ISpecificMessageProcessor mp;

            if ((m == null))
                return;

            lock (m_message_sending_pending_list)
            {
                m_message_sending_pending_list.Remove(m.Id);
                m.SendClose();
            }

            mp = FindMessageProcessor(m.Category);
            mp.UnregisterMessage(m);
            if (m_instrumentation != null)
                m_instrumentation.UnRegister(m.Id);
        }

        /// <summary>
        /// The message is looked up under the lock, but the full unregister runs after the lock is
        /// released, because that step takes the same lock again.
        /// </summary>
        internal static void UnregisterMessageSend(Guid mid)
        {
            if (mid == Guid.Empty)
                return;

            IMMessage m;
            lock (m_message_sending_pending_list)
            {
                if (!m_message_sending_pending_list.ContainsKey(mid))
                    return;

                m = m_message_sending_pending_list[mid].Message;
            }

            UnregisterMessageSend(m);
        }

        /// <summary>
        /// Unlike RegisterMessageSend, null input throws. Instrumentation StartReceive fires only
        /// when the first fragment creates the entry; later fragments just renew it through
        /// GoOnReceive.
        /// </summary>
        private static void RegisterMessageReceive(MessageHeader h, IMMessage m)
        {
            if ((m == null) || (h == null))
                throw new ArgumentNullException("h", LocalizedString.Get("invalid_object"));

            lock (m_message_receiving_pending_list)
            {
                if (m_message_receiving_pending_list.ContainsKey(m.Id))
                {
                    m_message_receiving_pending_list[m.Id].GoOnReceive();
                    return;
                }

                m_message_receiving_pending_list.Add(m.Id, new PendingEntry(h, m));

                if (m_instrumentation != null)
                    m_instrumentation.StartReceive(h);

            }
        }

        private static void UnregisterMessageReceive(IMMessage m)
        {
            if ((m == null))
                return;

            lock (m_message_receiving_pending_list)
            {
                if (m_message_receiving_pending_list.ContainsKey(m.Id))
                    m_message_receiving_pending_list.Remove(m.Id);
            }
        }

        public static bool IsSendingMessage(Guid id)
        {
            AssertState();

            return m_channel.IsSending(id);
        }

        /// <summary>
        /// Single-fragment messages are never registered, so they report false here even while
        /// being processed. The map is read without its lock.
        /// </summary>
        public static bool IsReceivingMessage(Guid id)
        {
            AssertState();

            return m_message_receiving_pending_list.ContainsKey(id);
        }

        /// <summary>
        /// Notifies lost BUG_REPORT receives, closes and clears all processors, stops the send
        /// guard and then the receive guard, and finally disposes the channel.
        /// </summary>
        public static void Close()
        {
            if (m_is_closing)
                return;

            m_is_closing = true;
            // m_channel becomes null, so later calls that use it, such as CancelSend, fail. The
            // local copy keeps the channel alive for the Dispose at the end.
            INetworkChannel nc = Interlocked.Exchange<NetworkChannel>(ref m_channel, null);

            //messages lost
            lock( m_message_receiving_pending_list )
            {
                foreach( KeyValuePair<Guid, PendingEntry> p
                    in m_message_receiving_pending_list )
                {
                    // Only pending receives in the BUG_REPORT category are reported as lost; the
                    // others are left as they are.
                    if( p.Value != null && p.Value.Message.Category == CausalEventCategory.BUG_REPORT)
                    {
                          LostMessage(p.Value.Message.Id, p.Value.Message.Category);
                    }
                }
            }
            
            lock (m_processors_list)
            {
                foreach (ISpecificMessageProcessor mp in m_processors_list.Values)
                {
                    mp.Close();
                }
                m_processors_list.Clear();
            }

            // Abort is followed by Join, so each guard thread has ended before the next step runs.
            m_guard_send.Abort();
            m_guard_send.Join();
            Console.Out.WriteLine(" <- Stop Message Processor send guard");

            m_guard_receive.Abort();
            m_guard_receive.Join();
            Console.Out.WriteLine(" <- Stop Message Processor receive guard");

            nc.Dispose();
        }
        #endregion

        /// <summary>
        /// An empty id is ignored; other ids are passed to the channel.
        /// </summary>
        internal static void CancelSend( CausalEventCategory category, Guid mid )
        {
            if (mid == Guid.Empty)
                return;

            m_channel.CancelSend(category, mid);
        }

        #region Specific Message processors for message processing

        /// <summary>
        /// After Close this silently drops the message. Headers marked Resend go through the
        /// channel's Resend path, and all others through Send.
        /// </summary>
        internal static void Send( MessageHeader mh, IMMessage m)
        {
            if( m_is_closing )
                return;

            Assert.Argument(m, "m");
            if( mh.FragmentType == (byte)MessageFragmentPosition.Resend )
            {
                m_channel.Resend(new Delivery(mh, m));
                return;
            }
            
            m_channel.Send( new Delivery( mh, m ) );
        }

        /// <summary>
        /// Only Ask headers are filtered: they pass only when the requested message is in the send
        /// pending map. Every other fragment type passes.
        /// </summary>
        internal static bool CanProcess( MessageHeader _mh )
        {
            // checking that the received message has some receiving object associated 
            return _mh.FragmentType != (int)(MessageFragmentPosition.Ask) ||
                (m_message_sending_pending_list.ContainsKey(_mh.MessageID));
        }

        /// <summary>
        /// Entry point for raw packets. It parses the header from the start of the packet data,
        /// records the sending peer, filters the header, and dispatches by fragment type.
        /// Serialization errors are dropped silently, and other errors are traced.
        /// </summary>
        internal static void Process(Object MMsg)
        {
            MulticastPacket NMsg = (MulticastPacket)MMsg;
			
            if( MMsg == null || NMsg == null || NMsg.Data == null || m_is_closing)
                return;

            try
            {
                using (MemoryStream ms = new MemoryStream(NMsg.Data))
                using (BinaryReader binreader = new BinaryReader(ms))
                {
                    // The header reads the leading bytes from the stream; the reader is left at
                    // the payload, which the dispatched method reads next.
                    MessageHeader mh = new MessageHeader(binreader);
                    mh.FromIP = NMsg.InIP;
                    mh.FromPort = NMsg.Port;

                    PeerMonitor.PeerWasSeen(mh.FromPeerID, NMsg.InIP, -1, NetworkType.UDP);

                    // very important to see the command fragment idx... some messages can be send without the
                    // real command... they are only there for the responding purpose
                    if (mh == null || mh.FragmentIdx < 0 || !CanProcess(mh) || !m_interact.CanProcessMessage(mh))
                        return;

                    // FirstPart and Resend fragments both carry payload and are handled alike. Ask
                    // carries a list of fragment indices. Any other type is ignored.
                    switch (mh.FragmentType)
                    {
                        case (int)MessageFragmentPosition.FirstPart:
                        case (int)MessageFragmentPosition.Resend:
                            ProcessFragment(mh, binreader);
                            break;

                        case (int)MessageFragmentPosition.Ask:
                            ProcessAskResend(mh, binreader);
                            break;

                    }
                }
            }
            catch (MHSerializationException)
            {
            }
            catch( Exception e)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Error : {0}", e.ToString()));
            }
        }

        /// <summary>
        /// Unencrypted headers succeed without touching the data. Otherwise data is replaced by the
        /// decrypted bytes, whose hash must equal the header's HashValue. A missing credit, a hash
        /// mismatch or any exception returns false.
        /// </summary>
        private static bool UnCrypt(MessageHeader mh, ref byte[] data)
        {
            if (!mh.Encrypt)
                return true;

            try
            {
                data = m_cm.DeCryptData(mh.ToGroupID, mh.ToPeerID, data);

                // checksum ...
                byte[] hash_value = m_cm.ComputeHash(data);
                if (!ByteArrayHelper.AreEquals(mh.HashValue, hash_value))
                {
                    Console.Out.WriteLine("Decrypt failed because hash value are not equals");
                    return false;
                }

                return true;
            }
            catch(CreditNotFoundException e )
            {
                System.Diagnostics.Trace.WriteLineIf(false, e.Message, "[WARNING]");
                return false;
            }
            catch( Exception e )
            {
                System.Diagnostics.Trace.WriteLine(
                    String.Format("Unexptected error in processessing message. detail:{0}",e),
                    "[EEROR]");
                return false;
            }
        }

        /// <summary>
        /// Adds one payload fragment to its message and completes the message when nothing is left.
        /// Fragments for a category with no processor, or for a message already marked, are
        /// dropped.
        /// </summary>
        private static void ProcessFragment(MessageHeader mh, BinaryReader br)
        {
            ISpecificMessageProcessor mp = FindMessageProcessor(mh.Category);
            if (mp == null)
                return;

            // Null means the processor considers the message already received, so it is marked
            // again and the fragment discarded.
            IMMessage m = mp.FindOrCreateMessage(mh);
            if (m == null)
            {
                Console.Out.WriteLine(" [{0}] Message already received -> marked ", mh.MessageID);
                m_interact.MarkMessage(mh.MessageID);
                return;
            }

            // Locking the message serializes concurrent fragments of the same message, covering
            // the mark check, the fragment write and the completion.
            lock (m)
            {
                if (m_interact.IsMessageMarked(mh.MessageID))
                    return;

                // Only multi-fragment messages enter the receive map. A single-fragment message
                // completes within this call and is never watched by the guard.
                if (m.FragmentCount > 1)
                    RegisterMessageReceive(mh, m);

                if (m.Length != 0)
                {
                    // The payload is prefixed with a 16-bit length and read as that many bytes.
                    System.Int16 length = br.ReadInt16();
                    byte[] message_content = br.ReadBytes(length);

                    // When decryption or the hash check fails, the partly received message is
                    // removed from the receive map, so the guard no longer asks for it.
                    if (!UnCrypt(mh, ref message_content))
                    {
                        if (m.FragmentCount > 1)
                        {
                            UnregisterMessageReceive(m);
                        }
                        return;
                    }
                    if (m_instrumentation != null)
                    {
                        if (mh.FragmentType == (byte)MessageFragmentPosition.Resend)
                            m_instrumentation.AnswerResendFragment(mh, message_content);
                        else
                            m_instrumentation.ReceiveFragment(mh, message_content);
                    }

                    // if already receive this one ... leave. 
                    if (!m.WriteFragment(mh.FragmentIdx, message_content))
                    {
                        // WriteFragment returns false for a fragment already stored. The channel
                        // is told to drop any pending resend of it, and completion is not retried.
                        m_channel.RemoveResend(mh);
                        
                        if (m_instrumentation != null)
                            m_instrumentation.AlreadyReceived(mh.MessageID, mh.FragmentIdx);

                        return;
                    }
                }
                else
                {
                    Console.Out.WriteLine("[{0}] Message length null!!", mh.MessageID);
                }

                // Also reached for zero-length messages, which TryCompleteMessage treats as
                // complete right away.
                TryCompleteMessage(mh, m);
            }
        }
        /// <summary>
        /// Builds and sends an Ask listing up to max_resend missing fragment indices. For example,
        /// 1000 fragments give min(1000 / 10 + 25, 256) = 125 indices, while 3000 fragments give
        /// 325, which is capped to 256.
        /// </summary>
        static void FindFragmentsForResend(MessageHeader mh, IMMessage msg)
        {
            Assert.Argument(mh, "mh");
            Assert.Argument(msg, "msg");

            // as we want to resend only a little bit ..
            int max_resend = Math.Min(msg.FragmentCount / MessageProcessorConstants.FRAGMENT_MAX_RESEND_DIVIDER + 25, 256);
            List<int> missing_fragments_list = msg.GiveUnreceivedFragment(max_resend);
            
            // No fragment is missing, so the message may only be waiting for completion, which is
            // tried directly.
            if (missing_fragments_list.Count == 0)
            {
                TryCompleteMessage(mh, msg);
                return;
            }

            // The Ask copies the original header and swaps the peers, so it goes back to the
            // sender. FragmentIdx carries the index count, and Length is 4 bytes per index; for
            // example, 12 missing fragments give Length 48.
            MessageHeader resend_header = new MessageHeader(mh);
            resend_header.FragmentType = (byte)MessageFragmentPosition.Ask;
            resend_header.ToPeerID = resend_header.FromPeerID;
            resend_header.FromPeerID = Data.PeerId;
            resend_header.FragmentIdx = missing_fragments_list.Count;
            resend_header.Length = 4 * missing_fragments_list.Count;
            resend_header.AttachedParameters = missing_fragments_list;
            
            m_channel.Send(new Delivery(resend_header, msg));
            if (m_instrumentation != null)
            {
                m_instrumentation.AskResendFragment(mh.MessageID, missing_fragments_list, msg.FragmentCount);
            }
        }

        /// <summary>
        /// Answers an Ask from another peer by resending the listed fragments of a message held in
        /// the send map. It renews the entry first and then answers only when this peer was the
        /// original sender.
        /// </summary>
        private static void ProcessAskResend(MessageHeader mh, BinaryReader br)
        {
            ISpecificMessageProcessor mp;

            mp = FindMessageProcessor(mh.Category);
            if (mp == null)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("Processor not found for category: {0}", mh.Category));
                return;
            }

            PendingEntry e;
            lock (m_message_sending_pending_list)
            {
                if (!m_message_sending_pending_list.ContainsKey(mh.MessageID))
                {
                    System.Diagnostics.Trace.WriteLineIf(Data.DebugMode,
                        String.Format("Message [{0}] not found for resend ... !!!!!", mh.MessageID));
                    return;
                }

                e = m_message_sending_pending_list[mh.MessageID];
                // A disposed message cannot be resent, so its entry is unregistered instead of
                // renewed. That call takes the send lock again, which this thread already holds.
                if (e.Message.isDisposed)
                {
                    UnregisterMessageSend(e.Message);
                    return;
                }

                e.GoOnSend();
            }

            // Entries for messages received from others are kept after completion; for those, this
            // peer stays silent and leaves the reply to the original sender.
            if( e.Header.FromPeerID != Data.PeerId )
            {
                System.Diagnostics.Trace.WriteLineIf(Data.DebugMode,
                    String.Format("\n\nWait ... Wait ... Wait ...\nWait for the original sender {0} to response (me={1}) \nWait ... Wait ... Wait ...\n", 
                    e.Header.FromPeerID, Data.PeerId) );

                return;
            }
            
            // The index count must not exceed FRAGMENT_MAX_RESEND and must fit in the unread bytes
            // at 4 bytes per index. For example, 40 unread bytes allow at most 10 indices.
            if (mh.FragmentIdx > MessageProcessorConstants.FRAGMENT_MAX_RESEND
                || mh.FragmentIdx > (br.BaseStream.Length - br.BaseStream.Position) / 4)
            {
                System.Diagnostics.Trace.WriteLineIf(Data.DebugMode,
                    String.Format("Invalid resend request for message [{0}] ({1} fragments)", mh.MessageID, mh.FragmentIdx));
                return;
            }

            // The incoming Ask header is reused as the Resend reply: the peers are swapped and
            // Length is taken from the stored message.
            mh.ToPeerID = mh.FromPeerID;
            mh.FromPeerID = Data.PeerId;
            mh.Length = e.Message.Length;

            mh.FragmentType = (byte)MessageFragmentPosition.Resend;
            List<Int32> message_fragment = new List<Int32>(mh.FragmentIdx);
            for (int i = 0; i < mh.FragmentIdx; i++)
            {
                message_fragment.Add(br.ReadInt32());
            }
            mh.AttachedParameters = message_fragment;

            m_channel.Resend( new Delivery(mh, e.Message) );
        }

        /// <summary>
        /// Returns false while fragments are missing, unless the message length is zero. On
        /// completion it marks the id, so later fragments of the message are ignored, hands the
        /// message to its category processor, and closes it there.
        /// </summary>
        private static bool TryCompleteMessage(MessageHeader mh, IMMessage msg)
        {
            Assert.Argument(msg, "msg");

            if (msg.Length != 0
                && msg.FragmentRemaining != 0)
                return false;

            m_interact.MarkMessage(mh.MessageID);

            // A completed multi-fragment message moves from the receive map to the send map. Later
            // Ask requests for it then pass CanProcess and reach ProcessAskResend, where only the
            // original sender answers.
            if (msg.FragmentCount > 1)
            {
                RegisterMessageSend(mh, msg);
                UnregisterMessageReceive(msg);
            }
                        
            ISpecificMessageProcessor mp = FindMessageProcessor(msg.Category);
            mp.Process(mh, msg);
            mp.CloseMessage(mh.MessageID);

            if (m_instrumentation != null)
                m_instrumentation.CompleteMessage(mh.MessageID);

            return true;
        }
        #endregion

        #region Instrumentation
        /// <summary>
        /// Replaces any earlier instrumentation, and null turns instrumentation off, because every
        /// use checks for null first.
        /// </summary>
        public static void RegisterInstrumentation(IMessageInstrumentation mi)
        {
            m_instrumentation = mi;
        }
        #endregion

        public static IMessageProcessorInteract GetMessageProcessorInteract()
        {
            return m_interact;
        }

        /// <summary>
        /// Writes one line per registered processor: its category, name and description.
        /// </summary>
        internal static void Dump(TextWriter t, IFormatProvider fp)
        {
            AssertState();

            lock (m_processors_list)
            {
                foreach (KeyValuePair<Com.EltaNex.Common.Global.CausalEventCategory, Com.EltaNex.Common.MessageProcessor.ISpecificMessageProcessor> kvp in m_processors_list)
                {
                    t.WriteLine("{0} : {1}/{2}", kvp.Key, kvp.Value.Name, kvp.Value.Description);
                }
            }
        }
    }
}
