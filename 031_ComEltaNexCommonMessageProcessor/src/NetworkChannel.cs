namespace Com.EltaNex.Common.Network
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using Com.EltaNex.Common.Configuration;
    using Com.EltaNex.Common.ToolBox.Security.Cryptography;
    using Delivery = global::Network.Delivery;

    /// <summary>
    /// The UDP multicast channel. Each packet is a 110-byte MessageHeader followed, for a fragment,
    /// by a 16-bit length and at most FRAGMENT_SIZE bytes of the message, or, for a resend request,
    /// by the requested fragment indices (4 bytes each). Fragments addressed to a group are
    /// encrypted with the group's key and carry the hash of their plain text. Deliveries leave one
    /// at a time from a queue, paced at MCrate bytes per second. Group address, port, TTL, rate and
    /// the file download limit are settings ("MCip", "MCport", "MCttl", "MCrate", "MCMaxDownload").
    /// While Disconnected (trial mode), nothing is sent or received.
    /// </summary>
    public class NetworkChannel : INetworkChannel, IDisposable
    {
        /// <summary>
        /// Largest payload of one fragment: a plain fragment packet is at most 110 + 2 + 1190 =
        /// 1302 bytes.
        /// </summary>
        public const int FRAGMENT_SIZE = 1190;

        /// <summary>
        /// Settings are kept as strings under their keys; SetValue accepts only the keys set in the
        /// constructor.
        /// </summary>
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();
        private readonly LinkedList<Delivery> m_queue = new LinkedList<Delivery>();
        private Delivery m_current;
        private Socket m_socket;
        private global::Network.UDPSocketLimiter m_limiter;
        private Thread m_receiver;
        private Thread m_sender;
        private volatile bool m_running;
        private bool m_disconnected;
        private NetworkInterface m_interface;
        private IMessageProcessor m_mp;

        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        public NetworkChannel(bool trialMode)
        {
            // In trial mode the channel starts disconnected: Send and Resend are ignored and
            // received packets are dropped.
            m_disconnected = trialMode;
            m_values["MCip"] = "239.255.100.1";
            m_values["MCport"] = "5454";
            // TTL 1 keeps multicast packets on the local subnet. The rate is 1048576 bytes per
            // second (1 MiB/s).
            m_values["MCttl"] = "1";
            m_values["MCrate"] = "1048576";
            m_values["MCMaxDownload"] = "3";
        }

        #region Settings
        public IPAddress MulticastGroupIP
        {
            // Parsed on every read, so a changed setting is seen at the next read; an open socket
            // keeps what Start read.
            get { return IPAddress.Parse(m_values["MCip"]); }
            set { SetValue("MCip", value.ToString()); }
        }

        public int MulticastGroupPort
        {
            get { return int.Parse(m_values["MCport"]); }
            set { SetValue("MCport", value.ToString()); }
        }

        public int TTL
        {
            get { return int.Parse(m_values["MCttl"]); }
            set { SetValue("MCttl", value.ToString()); }
        }

        public NetworkInterface NetworkInterface
        {
            get { return m_interface; }
            set { m_interface = value; }
        }

        public IMessageProcessor MessageProcessor
        {
            get { return m_mp; }
            set { m_mp = value; }
        }

        public bool Disconnected
        {
            get { return m_disconnected; }
            set { m_disconnected = value; }
        }

        public bool IsConnected
        {
            get { return m_running && !m_disconnected; }
        }

        public string Name
        {
            get { return "Network"; }
        }

        public List<string> GetPropertyKeys()
        {
            return new List<string>(m_values.Keys);
        }

        public string GetValue(string key)
        {
            string v;
            if (!m_values.TryGetValue(key, out v))
                throw new ArgumentException("key");
            return v;
        }

        /// <summary>
        /// A null value (key missing from the storage) keeps the current one.
        /// </summary>
        public void SetValue(string key, string value)
        {
            if (!m_values.ContainsKey(key))
                throw new ArgumentException("key");
            // A null or unchanged value raises no event.
            if (value == null || value == m_values[key])
                return;
            // Parsed only to check it: a bad value throws and the old value stays.
            if (key == "MCip")
                IPAddress.Parse(value);
            else
                int.Parse(value);
            m_values[key] = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangeEventArgs(key));
        }

        public bool IsPersistent(string key)
        {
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
        #endregion

        #region Control
        /// <summary>
        /// Checks the settings; the socket is opened by Start.
        /// </summary>
        public void Init()
        {
            if (!IsMulticast(MulticastGroupIP))
                throw new ArgumentException("MCip is not a multicast address");
            // TTL 0 is accepted; only a negative TTL is rejected.
            if (MulticastGroupPort <= 0 || MulticastGroupPort > 65535 || TTL < 0)
                throw new ArgumentOutOfRangeException("MCport");
        }

        public void Start()
        {
            // Start and Stop both take the queue lock, so they never interleave, and a second
            // Start does nothing.
            lock (m_queue)
            {
                if (m_running)
                    return;
                Init();

                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // ReuseAddress lets other processes on this host bind the same port.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                s.Bind(new IPEndPoint(IPAddress.Any, MulticastGroupPort));
                // -1 when no IPv4 interface is chosen; membership then goes on the default
                // interface.
                int idx = InterfaceIndex();
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                    idx < 0 ? new MulticastOption(MulticastGroupIP, IPAddress.Any) : new MulticastOption(MulticastGroupIP, idx));
                if (idx >= 0)
                    s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(idx));
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, TTL);
                // Loopback is on, so this host receives its own packets too.
                s.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, true);

                m_socket = s;
                // The rate setting is read only here; a later change takes effect at the next
                // Start.
                m_limiter = new global::Network.UDPSocketLimiter(s, long.Parse(m_values["MCrate"]));
                // Set before the threads start, or their loops would exit at once.
                m_running = true;
                m_receiver = new Thread(ReceiveLoop) { IsBackground = true, Name = "MC receive" };
                m_sender = new Thread(SendLoop) { IsBackground = true, Name = "MC send" };
                m_receiver.Start();
                m_sender.Start();
            }
        }

        public void Stop()
        {
            Socket s;
            lock (m_queue)
            {
                if (!m_running)
                    return;
                // Cleared and pulsed inside the lock, so a SendLoop waiting on the queue wakes and
                // returns.
                m_running = false;
                s = m_socket;
                m_socket = null;
                m_queue.Clear();
                Monitor.PulseAll(m_queue);
            }
            // Closing the socket ends the blocking ReceiveFrom in the receive thread; it is done
            // outside the lock.
            s.Close();
            // No Join on the current thread, so Stop can be called from a send or receive callback
            // without blocking forever.
            if (m_sender != Thread.CurrentThread) m_sender.Join();
            if (m_receiver != Thread.CurrentThread) m_receiver.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        private int InterfaceIndex()
        {
            if (m_interface == null || !m_interface.Supports(NetworkInterfaceComponent.IPv4))
                return -1;
            return m_interface.GetIPProperties().GetIPv4Properties().Index;
        }

        private static bool IsMulticast(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            return b.Length == 4 && b[0] >= 224 && b[0] <= 239;
        }
        #endregion

        #region Sending
        public void Send(Delivery d)
        {
            if (d == null || m_disconnected)
                return;
            lock (m_queue)
            {
                m_queue.AddLast(d);
                Monitor.Pulse(m_queue);
            }
        }

        /// <summary>
        /// A resend of a message already waiting for one gets its fragments merged into it.
        /// </summary>
        public void Resend(Delivery d)
        {
            if (d == null || m_disconnected)
                return;
            lock (m_queue)
            {
                // Merging looks only at queued resends of the same message; the delivery being
                // sent is not checked.
                foreach (Delivery q in m_queue)
                    if (q.MessageId == d.MessageId && IsResend(q))
                    {
                        q.Merge(d);
                        return;
                    }
                m_queue.AddLast(d);
                Monitor.Pulse(m_queue);
            }
        }

        public void CancelSend(Com.EltaNex.Common.Global.CausalEventCategory category, Guid mid)
        {
            lock (m_queue)
            {
                // next is read before the removal, which unlinks n.
                for (LinkedListNode<Delivery> n = m_queue.First; n != null; )
                {
                    LinkedListNode<Delivery> next = n.Next;
                    if (n.Value.MessageId == mid)
                        m_queue.Remove(n);
                    n = next;
                }
                // The delivery being sent is disposed rather than removed; SendDelivery checks
                // IsDisposed before each fragment and stops.
                if (m_current != null && m_current.MessageId == mid)
                    m_current.Dispose();
            }
        }

        public void RemoveResends(Guid mid, int[] frgs)
        {
            if (frgs == null)
                return;
            lock (m_queue)
            {
                // Only queued resend requests of this message drop the given indices; other
                // deliveries are left as they are.
                foreach (Delivery q in m_queue)
                    if (q.MessageId == mid && IsResend(q))
                        foreach (int i in frgs)
                            q.RemoveFragment(i);
            }
        }

        public void RemoveResend(MessageHeader mh)
        {
            if (mh == null)
                return;
            RemoveResends(mh.MessageID, new int[] { mh.FragmentIdx });
        }

        public bool IsSending(Guid mid)
        {
            lock (m_queue)
            {
                // A disposed current delivery no longer counts as sending.
                if (m_current != null && m_current.MessageId == mid && !m_current.IsDisposed)
                    return true;
                foreach (Delivery q in m_queue)
                    if (q.MessageId == mid)
                        return true;
            }
            return false;
        }

        private static bool IsResend(Delivery d)
        {
            MessageHeader h = d.Header;
            // A Resend header without a fragment list is neither merged nor trimmed.
            return h != null && h.FragmentType == (byte)MessageFragmentPosition.Resend && h.AttachedParameters != null;
        }

        private void SendLoop()
        {
            while (m_running)
            {
                Delivery d;
                lock (m_queue)
                {
                    // Cleared before waiting, so IsSending and CancelSend never see a finished
                    // delivery.
                    m_current = null;
                    // The loop covers wakeups with nothing queued and Stop's PulseAll.
                    while (m_running && m_queue.Count == 0)
                        Monitor.Wait(m_queue);
                    if (!m_running)
                        return;
                    d = m_queue.First.Value;
                    m_queue.RemoveFirst();
                    m_current = d;
                }
                try
                {
                    SendDelivery(d);
                }
                catch (Exception e)
                {
                    // Errors after Stop come from the closed socket and are not logged; otherwise
                    // the loop goes on with the next delivery.
                    if (m_running)
                        System.Diagnostics.Trace.WriteLine("!> MC send [" + d.MessageId + "]: " + e);
                }
            }
        }

        private void SendDelivery(Delivery d)
        {
            MessageHeader mh = d.Header;
            IMMessage m = d.Message;
            if (d.IsDisposed)
                return;

            IPEndPoint group = new IPEndPoint(MulticastGroupIP, MulticastGroupPort);
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            // An Ask packet holds the header and the requested fragment indices, 4 bytes each, and
            // no message data.
            if (mh.FragmentType == (byte)MessageFragmentPosition.Ask)
            {
                mh.Serialize(bw);
                foreach (int i in mh.AttachedParameters)
                    bw.Write(i);
                bw.Flush();
                m_limiter.SendTo(ms.ToArray(), group);
                return;
            }

            // Every fragment of a normal send carries the FirstPart type; its index goes into the
            // header.
            byte type = mh.FragmentType == (byte)MessageFragmentPosition.Resend
                ? (byte)MessageFragmentPosition.Resend : (byte)MessageFragmentPosition.FirstPart;
            int length = m.Length;
            List<int> frgs;
            // The fragment list is copied under the delivery's lock, and the loop walks the copy.
            lock (d)
            {
                if (mh.AttachedParameters != null)
                    frgs = new List<int>(mh.AttachedParameters);
                else
                {
                    // a message of no length still goes out as one empty fragment
                    frgs = new List<int>();
                    for (int i = 0; i < Math.Max(m.FragmentCount, 1); i++)
                        frgs.Add(i);
                }
            }

            byte[] buffer = new byte[FRAGMENT_SIZE];
            foreach (int idx in frgs)
            {
                // Checked before each fragment, so Stop, CancelSend or a disconnect ends a long
                // send between packets.
                if (!m_running || d.IsDisposed || m_disconnected)
                    return;
                if (type == (byte)MessageFragmentPosition.Resend && !mh.AttachedParameters.Contains(idx))
                    continue; // answered meanwhile by another peer

                // ReadFragment returns the fragment's byte count, at most FRAGMENT_SIZE; an empty
                // message sends 0 bytes without reading.
                byte[] data = new byte[length == 0 ? 0 : m.ReadFragment(idx, buffer, FRAGMENT_SIZE)];
                Array.Copy(buffer, data, data.Length);

                MessageHeader fh = new MessageHeader(mh);
                fh.FragmentType = type;
                if (fh.ToGroupID != Guid.Empty)
                {
                    AbstractCryptoManager cm = AbstractCryptoManager.GetManager();
                    // The hash is of the plain data, taken before it is encrypted.
                    fh.HashValue = cm.ComputeHash(data);
                    data = cm.EncryptData(fh.ToGroupID, fh.ToPeerID, data);
                    fh.Encrypt = true;
                }

                // The stream is reused and emptied before each packet.
                ms.SetLength(0);
                fh.Serialize(bw, length, idx);
                bw.Write((short)data.Length);
                bw.Write(data);
                bw.Flush();
                m_limiter.SendTo(ms.ToArray(), group);

                if (m_mp != null)
                    m_mp.FragmentSent(mh, m);
            }
        }
        #endregion

        #region Receiving
        private void ReceiveLoop()
        {
            // 65536 bytes holds any UDP datagram.
            byte[] buffer = new byte[65536];
            while (m_running)
            {
                try
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n = m_socket.ReceiveFrom(buffer, ref from);
                    // Packets are still read while disconnected or without a processor, then
                    // dropped.
                    if (m_disconnected || m_mp == null)
                        continue;
                    MulticastPacket p = new MulticastPacket();
                    // Copied out because the buffer is reused by the next receive.
                    p.Data = new byte[n];
                    Array.Copy(buffer, p.Data, n);
                    p.From = (IPEndPoint)from;
                    m_mp.Process(p);
                }
                catch (Exception e)
                {
                    if (m_running)
                        System.Diagnostics.Trace.WriteLine("!> MC receive: " + e.Message);
                }
            }
        }
        #endregion
    }
}
