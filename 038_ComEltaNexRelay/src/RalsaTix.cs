/*
 * Keeps one TLS link to a relay server open and tunnels peer traffic over it in frames that each
 * start with a 40-byte header. The private constructor of the static singleton subscribes to
 * network-change and PeerMonitor activity events; Start and ScheduleConnection then arm a one-shot
 * timer whose callback, Connect, opens a direct, HTTP-tunnelled or SOCKS socket, wraps it in an
 * SslClientStream, starts a receive thread and sends a CONNECTION_READY frame. The receive thread
 * must first get the server's matching acceptance frame, which moves the state to Connected and
 * disposes the timer; after that it dispatches each frame by destination, type and length to the
 * static events. Outgoing frames go through a high-priority queue and a normal queue, and one
 * merged write is in flight at a time: activeSend is the flag and OnEndSend chains the next write.
 * Read and write failures tear the link down and reschedule, and plain retries after failed
 * connects wait 10 s, then double up to 5 min.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Com.EltaNex.Relay.Proxys;
using Com.EltaNex.Common.Global;
using Org.Mentalis.Network.ProxySocket;
using System.IO;
using System.Reflection;
using MonoTorrent.BEncoding;
using System.Text;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Network;
using Mono.Security.Protocol.Tls;
using Com.EltaNex.Common.ToolBox;
using Com.DrareNor.Network.Utils;
using System.Net.NetworkInformation;

namespace Com.EltaNex.Relay
{
    /// <summary>
    /// Launches a connection to a Relay server
    /// </summary>
    public class RalsaTix : IRelayManager, IInitializable
    {
        /// <summary>
        /// Carries the running count of failed attempts; OnConnectionFailed increments the
        /// singleton's connectionTry before building it, so the first failure reports 1.
        /// </summary>
        public class ConnectionFailedArgs : EventArgs
        {
            private readonly int nb;
            public int NumberTry { get { return nb; } }
            public ConnectionFailedArgs(int nbtry)
            {
                nb = nbtry;
            }
        }

        /// <summary>
        /// Built by OnDestinationNotAvailable when a received frame's destination id is not the
        /// local peer's; Message is a private copy trimmed to the frame's body length.
        /// </summary>
        public class DestinationNotAvailableArgs : EventArgs
        {
            private readonly Guid id;
            private readonly Byte[] msg;
            public Guid IdDestination { get { return id; } }
            public Byte[] Message { get { return msg; } }
            public DestinationNotAvailableArgs(Guid Id, Byte[] Msg)
            {
                id = Id;
                msg = Msg;
            }
        }

        /// <summary>
        /// Message is the receive loop's working buffer itself, usually 50 KB long, so only the
        /// first Length bytes belong to this frame.
        /// </summary>
        public class MessageReceivedArgs : EventArgs
        {
            private readonly byte[] msg;
            private readonly Guid fpid;
            private readonly int l;
            public byte[] Message { get { return msg; } }
            public Guid From { get { return fpid; } }
            public int Length { get { return l; } }

            public MessageReceivedArgs(Guid from, byte[] Msg, int length)
            {
                msg = Msg;
                fpid = from;
                l = length;
            }
        }

        /// <summary>
        /// Guards state, m_running and the reconnection timer through the WriterLock and ReaderLock
        /// wrappers; UpdateState takes the writer lock again while ScheduleConnection,
        /// ForceReconnect or SetValue already hold it.
        /// </summary>
        private readonly ReaderWriterLock m_rwl = new ReaderWriterLock();
        /// <summary>
        /// One-shot timer whose callback is Connect; null means no attempt is pending.
        /// ProcessAcceptanceMessage disposes it on success, and the network-change handler disposes
        /// it when CanConnect is false.
        /// </summary>
        private Timer m_scheduledReconnection = null;

        /// <summary>
        /// Delay in ms of the pending attempt; 0 means the attempt was scheduled to run at once and
        /// makes the next backoff step m_initOffsetTime.
        /// </summary>
        private int m_connectionOffsetTime = 0;
        private int m_initOffsetTime = 10000;
        private int m_maxTime = 1000 * 60 * 5; // 5 min max to reconnect
        private bool isResumeConnection = false;

        private int maxConnectionTry = 5;
        private int periodConnectionTry = 6000;

        /// <summary>
        /// Current RelayState; it is assigned only in UpdateState, which also publishes every
        /// accepted change to PeerMonitor.
        /// </summary>
        private RelayState state = RelayState.Disconnected;

        /// <summary>
        /// Relay endpoint stored by InternalSetParams. A null host makes CanConnect false, and
        /// Connect skips dialing while the host is null or the port is 0 or less.
        /// </summary>
        private int serveurPort = 0;
        private IPAddress serveurHost = null;

        /// <summary>
        /// connectToRelay resets this to None at the start of each attempt and sets HTTP there when
        /// the system proxy for the meeting-point URL is an http proxy.
        /// </summary>
        private ProxyType proxy = ProxyType.None;
        private int proxyPort;
        private string proxyHost;

        /// <summary>
        /// Proxy credentials used by both SOCKS paths and by the HTTP tunnel when the configured
        /// proxy gives no Basic credential.
        /// </summary>
        private string user = "";
        private string passwd = "";

        /// <summary>
        /// The 16 bytes of the local Guid, set by InitConnection. While it is null,
        /// ScheduleConnection sets Error and schedules nothing; every outgoing header copies it as
        /// the sender field.
        /// </summary>
        private byte[] localId = null;

        /// <summary>
        /// Consecutive failed attempts, raised by OnConnectionFailed and reset to 0 by
        /// ProcessAcceptanceMessage; an odd value sends the next attempt to port 443.
        /// </summary>
        private int connectionTry = 0;

        private bool m_running = false;
        /// <summary>
        /// Successful links counted per port kind. Once more than two have succeeded on 443 and
        /// none on the configured port, Connect always picks 443. m_isSSLPort records the kind the
        /// current attempt used, so ProcessAcceptanceMessage increments the right counter.
        /// </summary>
        private int m_SSLConnection = 0;
        private bool m_isSSLPort = false;
        private int m_connection = 0;
        /// <summary>
        /// Ticks of the last frame that passed the length check; 0 means no such frame since the
        /// last cleanup and turns the idle keep-alive check off.
        /// </summary>
        private long m_lastReceived = 0;
        /// <summary>
        /// Meeting-point address taken from the MeetingPoint configuration value, with a built-in
        /// default. connectToRelay also uses it to look up the system proxy.
        /// </summary>
        private static readonly Uri mpUrl = new Uri(AppConfigManager.GetCustomValue("MeetingPoint") ?? "http://meetingpoint.relayservice.example/track/MP3.php");

        public DateTime NextConnectionRetry { get { return DateTime.Now; } }

        /// <summary>
        /// True in Connected state, and also whenever no attempt is pending while a TLS stream
        /// exists, which covers Communication before acceptance. As a side effect, while
        /// Disconnected with no host it takes the first relay PeerMonitor lists and passes it to
        /// SetParam, which queues a reconnect because the endpoint changes.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (state == RelayState.Connected)
                    return true;

                if (m_scheduledReconnection == null && sslStream != null)
                    return true;
     
                if (state == RelayState.Disconnected)
                {
                    if (serveurHost == null)
                    {
                        List<RelayServer> v = Com.EltaNex.Common.Global.PeerMonitor.RelayLocation;
                        if (v != null && v.Count > 0)
                        {
                            SetParam(v[0].IP.ToString(), v[0].Port);
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns false without sending when not connected; otherwise it queues a keep-alive
        /// addressed to the local peer id and reports true whatever SendKA returns.
        /// </summary>
        public bool CheckConnectivity()
        {
            if (!this.IsConnected) return false;

            this.SendKA(Data.PeerId);
            return true;
        }

        /// <summary>
        /// Posts req as UTF-8 to the meeting point and decodes the reply as bencode. A non-OK
        /// status becomes a bencoded error dictionary, so callers have a single parse path. Web
        /// errors raise ConnectionError and return null, and other exceptions propagate. A timeOut
        /// of 0 or less keeps the request's default timeout.
        /// </summary>
        public IBEncodedValue AskToMeetingPoint(string req, int timeOut)
        {
            if (string.IsNullOrEmpty(req)) throw new ArgumentException("req");

            // g tags this call's two console lines so the start and elapsed-time lines of
            // overlapping calls can be matched.
            Guid g = Guid.NewGuid();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Console.WriteLine("[" + g + "] Connecting to URL: " + mpUrl);

            System.Net.HttpWebResponse m_wresp = null;

            try
            {
                System.Net.HttpWebRequest m_wreq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(mpUrl);
                if (timeOut > 0)
                    m_wreq.Timeout = timeOut;

                m_wresp = Com.DrareNor.Network.Utils.ProxyHelper.GetContentFromRequest(m_wreq, Encoding.UTF8.GetBytes(req)) as System.Net.HttpWebResponse;

                string ret;
                if (m_wresp.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader Reader = new StreamReader(m_wresp.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        ret = Reader.ReadToEnd();
                    }
                }
                else
                {
                    string err = "bad_response_status_code_" + m_wresp;
                    // Wraps err as a one-key dictionary; a 10-char err gives d5:error10:, then the
                    // err text, then a closing e.
                    ret = string.Format("d5:error{0}:{1}e", err.Length, err);
                }

                return BEncode.Decode(Encoding.UTF8.GetBytes(ret));
            }
            catch (System.Net.WebException webex)
            {
                string errmsg = string.Format("{2:yyyy/MM/dd HH:mm:ss} !> AskMP: {0} - {1}", webex.Status, webex.Message, DateTime.Now);
                // Connect and name-resolution failures are traced only in debug mode, but every
                // web error still reaches ConnectionError listeners.
                if (Data.DebugMode || (webex.Status != WebExceptionStatus.ConnectFailure && webex.Status != WebExceptionStatus.NameResolutionFailure))
                    System.Diagnostics.Trace.WriteLine(errmsg);
                OnConnectionError(Com.EltaNex.Common.Localization.LocalizedString.Get("Error.ConnectRelay", webex.Message), webex);
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sw.Stop();
                Console.WriteLine("[" + g + "] Elapsed time: " + sw.ElapsedMilliseconds + " ms");
                // The response is closed in finally so its connection is released even when
                // reading or decoding threw.
                if (m_wresp != null)
                    m_wresp.Close();
            }
        }

        /// <summary>
        /// Private twin of CheckConnectivity, called from the activity tick when the link has been
        /// quiet.
        /// </summary>
        private bool CheckRelayConnectivity()
        {
            if (!IsConnected) return false;
            SendKA(Data.PeerId);
            return true;
        }

        /// <summary>
        /// Relay last passed to SetParam(RelayServer); null until then or after SetParam(null). It
        /// supplies the endpoint and name to state reports and to the IRelayManager.RelayServer
        /// snapshot.
        /// </summary>
        private RelayServer m_relay;

        /// <summary>
        /// The relay server with the state the peer monitor holds (as the server reports it to its clients).
        /// </summary>
        ZalreTix.Common.Network.RelayServer IRelayManager.RelayServer
        {
            // Each read builds a new object; the endpoint comes from m_relay when set, and an
            // empty server is used otherwise.
            get
            {
                RelayStateEventArgs s = Com.EltaNex.Common.Global.PeerMonitor.RelayState;
                var r = m_relay != null ? new ZalreTix.Common.Network.RelayServer(m_relay.IP, m_relay.Port, m_relay.Name) : new ZalreTix.Common.Network.RelayServer();
                r.State = s.State;
                r.Message = s.Message;
                r.NextTime = s.NextTime;
                return r;
            }
        }
        
        /// <summary>
        /// Under the writer lock: with no pending attempt and a state other than Disconnected it
        /// does nothing; with no pending attempt while Disconnected it schedules an immediate
        /// attempt; with a pending attempt it clears Data.RelayLocation, takes the first relay from
        /// PeerMonitor and moves the timer to fire now.
        /// </summary>
        public void ForceReconnect()
        {
            using (new WriterLock(m_rwl))
            {
                if (m_scheduledReconnection == null && state != RelayState.Disconnected)
                    return;

                if (m_scheduledReconnection == null)
                {
                    ScheduleConnection(0);
                    return;
                }
                
                Data.RelayLocation = null;    
                
                Console.WriteLine("(!)> Update relay location");
                RalsaTix.UpdateRelayConnection();
                m_connectionOffsetTime = 0;
                // Setting the offset to 0 also restarts the backoff, so the next plain retry waits
                // m_initOffsetTime again.
                m_scheduledReconnection.Change(m_connectionOffsetTime, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Adopts the first relay PeerMonitor lists; SetParam queues a reconnect only if that
        /// relay's endpoint differs from the stored one.
        /// </summary>
        private static void UpdateRelayConnection()
        {
            List<RelayServer> v = Com.EltaNex.Common.Global.PeerMonitor.RelayLocation;
            if (v != null && v.Count > 0)
            {
                RalsaTix.SetParam(v[0]);
            }
        }

        /// <summary>
        /// A null relay only republishes the current state to PeerMonitor; forceRaise makes
        /// UpdateState do this even though the state does not change.
        /// </summary>
        public void UpdateRelayConnection(RelayServer relay)
        {
            if (relay == null)
            {
                this.UpdateState(this.state, true);
            }
            else
                RalsaTix.SetParam(relay);
        }

        public bool IsRunning { get { return m_running; } }

        /// <summary>
        /// Reads the embedded certificate resource on every access and returns a new
        /// X509Certificate2, or null when the resource is absent.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                Byte[] rawdata;
                using (Stream resStream = System.Reflection.Assembly.GetAssembly(typeof(RalsaTix))
                    .GetManifestResourceStream("Com.EltaNex.Relay.Certs.mp.crt"))
                {
                    if (resStream == null) return null;
                    rawdata = new Byte[resStream.Length];
                    resStream.Read(rawdata, 0, rawdata.Length);
                }
                return new X509Certificate2(rawdata);
            }
        }

        #region Events
        /// <summary>
        /// All static events below are raised with a null sender, except ConnectionLost and
        /// PeerConnection, which pass the peer Guid as sender.
        /// </summary>
        public static event EventHandler<EventArgs> ErrorSending;

        public static event EventHandler<EventArgs> ErrorReceving;

        public static event EventHandler<EventArgs> PeerConnection;

        public static event EventHandler<ConnectionFailedArgs> ConnectionFailed;

        public static event EventHandler<EventArgs> ConnectionLost;

        public static event EventHandler<EventArgs> UnableToConnect;

        public static event EventHandler<EventArgs> ErrorAuthentification;

        public static event EventHandler<DestinationNotAvailableArgs> DestinationNotAvailable;

        public static event EventHandler<MessageReceivedArgs> MessageReceived;

        /// <summary>
        /// Raised synchronously on the receive thread; the loop reads the next frame into the same
        /// array only after the handlers return.
        /// </summary>
        private static void OnMessageReceived(Guid fpid, Byte[] Message, int length)
        {
            if (MessageReceived != null)
            {
                MessageReceived.Invoke(null, new MessageReceivedArgs(fpid, Message, length));
            }
        }

        private static void OnDestinationNotAvailable(Guid IdDestination, Byte[] Message, int length)
        {
            if (DestinationNotAvailable != null)
            {
                // Raised asynchronously, so the receive loop is not held up by handlers. The
                // handlers get a copy of the frame's bytes, as the next frame overwrites the buffer.
                Byte[] msg = new Byte[length];
                Buffer.BlockCopy(Message, 0, msg, 0, length);
                DestinationNotAvailable.BeginInvoke(null, new DestinationNotAvailableArgs(IdDestination, msg), null, null);
            }
        }

        private static void OnError_Authentification()
        {
            if (ErrorAuthentification != null)
            {
                ErrorAuthentification.Invoke(null, System.EventArgs.Empty);
            }
        }

        private static void OnError_Sending()
        {
            if (ErrorSending != null)
            {
                ErrorSending.Invoke(null, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The counter is incremented before the null check, so it counts even with no subscribers;
        /// its parity then picks the port for the next Connect.
        /// </summary>
        private static void OnConnectionFailed()
        {
            _singleton.connectionTry++;
            if (ConnectionFailed != null)
            {
                ConnectionFailed.Invoke(null, new ConnectionFailedArgs(_singleton.connectionTry));
            }
        }

        private static void OnError_Receving()
        {
            if (ErrorReceving != null)
            {
                ErrorReceving.Invoke(null, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// From the receive error path, pid is the destination id of the last header read, or
        /// Guid.Empty if no header was parsed.
        /// </summary>
        private static void OnConnectionLost(Guid pid)
        {
            if (ConnectionLost != null)
            {
                ConnectionLost.Invoke(pid, System.EventArgs.Empty);
            }
        }
        #endregion Events

        #region Members from Service
        /// <summary>
        /// Built once during type initialisation, so the constructor's event subscriptions and
        /// certificate import happen before the singleton is first used.
        /// </summary>
        static private readonly RalsaTix _singleton = new RalsaTix();

        /// <summary>
        /// True only with an active network, a host, a port of 0 or more and the service started.
        /// </summary>
        private bool CanConnect { get { var v = NetworkConfiguration.HasActiveConnection && serveurHost != null && serveurPort >= 0 && m_running;
            if (!v && NetworkConfiguration.HasActiveConnection) {
                var rl = Com.EltaNex.Common.Global.PeerMonitor.RelayLocation;
            }
            return v;
            } }

        public static bool IsConnectedToRelay { get { return _singleton.IsConnected; } }

        public static string Location
        {
            get
            {
                // Before any endpoint is set, this yields ":0" because the null host concatenates
                // as empty.
                return _singleton.serveurHost + ":" + _singleton.serveurPort;
            }
        }

        public int MaxConnectionTry { get { return maxConnectionTry; } set { maxConnectionTry = value; } }
        public int PeriodConnectionTry { get { return periodConnectionTry; } set { periodConnectionTry = value; } }

        public event EventHandler<Com.EltaNex.Common.Global.MonitorErrorArgs> ConnectionError;

        public static RalsaTix Instance
        {
            get { return _singleton; }
        }

        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        bool _enabled = true;

        /// <summary>
        /// Subscribes to the network-availability and activity-tick events, creates both send
        /// queues and imports the embedded certificates into the current user's store.
        /// </summary>
        private RalsaTix()
        {
            PeerMonitor.RegisterRelayManager(this);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
            PeerMonitor.ActivityTicks += PeerMonitor_ActivityTicks;

            // Created once so every BeginWrite reuses the same delegate.
            this._endSendCallback = new AsyncCallback(this.OnEndSend);

            _sendQueue = new BlockingQueue<RelayMessage>(20);
            _highPriorityQueue = new Queue<RelayMessage>();

            CheckAndAddCertificates();
        }

        /// <summary>
        /// On each tick, once this peer has an id and a frame has arrived since the last cleanup,
        /// it sends a keep-alive if nothing has arrived for 90 s. Sending does not touch
        /// m_lastReceived, so the check repeats on each tick until a frame arrives. Errors are only
        /// traced in debug mode.
        /// </summary>
        void PeerMonitor_ActivityTicks(object sender, EventArgs e)
        {
            try
            {
                if (Data.PeerId != Guid.Empty && this.m_lastReceived > 0)
                {
                    var d = new TimeSpan(0, 1, 30);
                    // d.Ticks is 90 s in 100 ns ticks, 900,000,000, so the check fires once the
                    // last frame is that old.
                    if (this.m_lastReceived + d.Ticks <= DateTime.Now.Ticks)
                        CheckRelayConnectivity();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(Data.DebugMode, string.Format("pmat: {0}", ex));
            }
        }

        #region IPersistant Membres

        /// <summary>
        /// Get The keys of the properties implemented
        /// </summary>
        /// <returns>The list of keys of all properties implemented.</returns>
        public List<string> GetPropertyKeys()
        {
            // Enabled is the only key; GetValue throws for any other key, and SetValue ignores it.
            return new List<string>() { "Enabled" };
        }

        /// <summary>
        /// Gets value of property for this instance given key.
        /// </summary>
        /// <param name="key">The key of the property that you wish to retrieve.</param>
        /// <returns>The current value of this property</returns>
        /// <remarks>the Value is not the current value but the value of the configuration.
        /// 	When changed it has no effect on the and
        /// 	and will take effect when needed.
        /// </remarks>
        public string GetValue(string key)
        {
            if (key == "Enabled")
                return _enabled.ToString();

            throw new ArgumentException("key");
        }

        /// <summary>
        /// Sets value of property for this instance given key.
        /// </summary>
        /// <param name="key">The key of the property to set</param>
        /// <param name="value">The new value of this property.</param>
        public void SetValue(string key, string value)
        {
            // Unparsable or unchanged values do nothing. Enabling restarts only from Disabled when
            // not running, and it first moves the state to Disconnected because start refuses to
            // run in Disabled. Disabling stops the service and then forces Disabled with a
            // message.
            if (key == "Enabled")
            {
                bool enabled;
                if (bool.TryParse(value, out enabled))
                {
                    if (_enabled != enabled)
                    {
                        _enabled = enabled;
                        if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangeEventArgs("Enabled"));

                        if (enabled)
                        {
                            using (new WriterLock(m_rwl))
                            {
                                if (!m_running && this.state == RelayState.Disabled)
                                {
                                    this.UpdateState(RelayState.Disconnected, false);
                                    start();
                                }
                            }
                        }
                        else
                        {
                            using (new WriterLock(m_rwl))
                            {
                                if (m_running) stop();
                            }
                            // Called after the lock is released; UpdateState takes the lock
                            // itself. stop's cleanup has just set Disconnected, so the check for
                            // Disabled with the service off does not block this update.
                            this.UpdateState(RelayState.Disabled, "Message.RelayDisabled", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the value of the specified key is persistent
        /// </summary>
        /// <param name="key">The key of the property to test for Persitence</param>
        /// <returns>True if the specified key is persistent; otherwise, False.</returns>
        public bool IsPersistent(string key)
        {
            // Every key is reported persistent.
            return true;
        }

        #endregion IPersistant Members

        #region IInitializable Members

        /// <summary>
        /// Called just before loading of persitent properties
        /// </summary>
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

        public string Name
        {
            get
            {
                return "RelayNet";
            }
        }

        #endregion IInitializable Members
        #endregion Members from Service

        /// <summary>
        /// Also called with null arguments by w when Connect finds no endpoint. It drops any live
        /// stream, then either cancels the pending attempt when connecting is now impossible, or
        /// asks for a new attempt when none is pending and connecting is possible. The proxy state
        /// is reset in either case.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (sslStream != null)
            {
                CleanupConnection("Network.Availability.Changed");
            }
            bool resetConn = false;
            using (new WriterLock(m_rwl))
            {
                if (m_scheduledReconnection != null && !CanConnect)
                {
                    m_scheduledReconnection.Change(Timeout.Infinite, Timeout.Infinite);
                    m_scheduledReconnection.Dispose();
                    m_scheduledReconnection = null;
                    this.UpdateState(RelayState.Disconnected, false);
                }
                else if (m_scheduledReconnection == null && CanConnect)
                    resetConn = true;
                ProxyHelper.ResetProxyState();
            }
            // Called after the lock is released; ScheduleConnection takes it again and rechecks
            // CanConnect.
            if (resetConn)
                ScheduleConnection();
        }

        /// <summary>
        /// conf[0] is the delay in ms, and conf[1] marks the attempt as a resume after a lost link.
        /// A disabled service only republishes Disabled, and a missing localId gives Error. With no
        /// pending timer, a new timer is created only when CanConnect, using conf[0] or 0. With a
        /// pending timer, it is re-armed to conf[0], or to the next backoff step when no delay is
        /// given.
        /// </summary>
        private void ScheduleConnection(params int[] conf)
        {
            if (!_enabled)
            {
                this.UpdateState(RelayState.Disabled, "Message.RelayDisabled", true);
                return;
            }
            using (new WriterLock(m_rwl))
            {
                if (this.localId == null)
                    this.UpdateState(RelayState.Error, true);
                else if (m_scheduledReconnection == null && CanConnect)
                {
                    this.UpdateState(RelayState.InitCommunication, true);
                    m_connectionOffsetTime = conf != null && conf.Length > 0 ? conf[0] : 0;
                    isResumeConnection = conf != null && conf.Length > 1 && conf[1] > 0;
                    Console.Out.WriteLine("\n\n (!)> Resume Communication? " + isResumeConnection);

                    // A period of Timeout.Infinite makes the timer one-shot; while it exists, it
                    // is re-armed with Change instead of being recreated.
                    m_scheduledReconnection = new System.Threading.Timer(new System.Threading.TimerCallback(Connect), this, m_connectionOffsetTime, Timeout.Infinite);
                }
                else if (m_scheduledReconnection != null)
                {
                    this.UpdateState(RelayState.InitCommunication, true);
                    isResumeConnection = conf != null && conf.Length > 1;
                    Console.Out.WriteLine("\n\n (!)> Resume Communication?? " + isResumeConnection);
                    if (conf != null && conf.Length > 0)
                    {
                        m_connectionOffsetTime = conf[0];
                    }
                    else
                    {
                        if (m_connectionOffsetTime == 0)
                            m_connectionOffsetTime = m_initOffsetTime;
                        else
                            m_connectionOffsetTime = m_connectionOffsetTime * 2 > m_maxTime ? m_maxTime : m_connectionOffsetTime * 2;
                    }
                    m_scheduledReconnection.Change(m_connectionOffsetTime, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Timer callback for one attempt. It returns early when no endpoint is known (handing off
        /// to the network-change logic on the pool), when CanConnect is false, or when UpdateState
        /// refuses TryingConnect because the service is disabled. It picks port 443 when
        /// ProxyHelper.UseProxy is set, after an odd number of failures, or when only 443 has
        /// worked more than twice; otherwise it uses the configured port.
        /// </summary>
        private void Connect(Object o)
        {
            bool shouldChangeConnection = false;
            try
            {
                Console.Out.WriteLine(" > Try to connect to Relay (after {0} seconds)", m_connectionOffsetTime / 1000);
                System.Net.IPEndPoint endpoint;
                bool success;
                Nullable<bool> shouldRetry;

                if (serveurHost == null || serveurPort <= 0)
                {
                    shouldChangeConnection = false;

                    // wait is created from w on first need and reused afterwards.
                    if (wait == null)
                        wait = w;
                    ThreadPool.QueueUserWorkItem(wait);
                    return;
                }

                using (new ReaderLock(m_rwl))
                {
                    if (!CanConnect) return;
                }
                if (!this.UpdateState(RelayState.TryingConnect, true))
                {
                    shouldChangeConnection = false;
                    return;
                }

                if (ProxyHelper.UseProxy || (connectionTry % 2 > 0) || (m_SSLConnection > 2 && m_connection == 0))
                {
                    endpoint = new IPEndPoint(serveurHost, 443);
                    m_isSSLPort = true;
                }
                else
                {
                    endpoint = new IPEndPoint(serveurHost, serveurPort);
                    m_isSSLPort = false;
                }
                connectToRelay(endpoint, out success, out shouldRetry);
                if (success)
                {
                    this.UpdateState(RelayState.Communication, true);
                    shouldChangeConnection = false;
                }
                else
                {
                    // Each failure path of connectToRelay assigns shouldRetry, so Value holds a
                    // value here.
                    shouldChangeConnection = shouldRetry.Value;
                }
            }
            catch (Exception ex)
            {
                // An exception raised before the outcome is known is only traced, and
                // shouldChangeConnection stays false, so this attempt schedules no retry.
                System.Diagnostics.Trace.WriteLine("ECRly: " + ex);
            }
            finally
            {
                if (shouldChangeConnection)
                {
                    // connectionTry is 1 right after the first failure; with no earlier success on
                    // either port, the retry comes after 2 s and, 1 being odd, goes to port 443.
                    if (this.connectionTry == 1 && m_SSLConnection == 0 && m_connection == 0)
                        this.ScheduleConnection(2 * 1000);
                    else
                        this.ScheduleConnection();
                }
            }
        }

        /// <summary>
        /// Change state of connection
        /// </summary>
        /// <param name="newState">state to change into</param>
        /// <returns>returns a boolean which is true if the state really changed</returns>
        private bool UpdateState(RelayState newState, bool forceRaise)
        {
            return UpdateState(newState, null, forceRaise);
        }
        /// <summary>
        /// Returns false without changes when the state is unchanged and forceRaise is false, when
        /// the service is disabled and already Disabled, or when Communication would overwrite
        /// Connected. Otherwise it publishes to PeerMonitor first and stores the state after that.
        /// </summary>
        private bool UpdateState(RelayState newState, string message, bool forceRaise)
        {
            if (newState == state && !forceRaise) { return false; }
            using (new WriterLock(m_rwl))
            {
                if (state == RelayState.Disabled && !_enabled)
                    return false;

                // Communication never overwrites Connected. Acceptance may arrive before Connect
                // reaches this call.
                if (newState == RelayState.Communication && state == RelayState.Connected)
                {
                    return false;
                }

                // Reports the wait the backoff is about to take, in seconds: offset 0 gives
                // 10000/1000 = 10, and offset 10000 gives 20000/1000 = 20, matching what
                // ScheduleConnection sets next when no delay is given.
                if (newState == RelayState.InitCommunication)
                    Com.EltaNex.Common.Global.PeerMonitor.ChangeRelayState(new RelayStateEventArgs(m_relay, newState, ((this.m_connectionOffsetTime == 0 ? m_initOffsetTime : m_connectionOffsetTime*2)/1000)));
                else if (newState == RelayState.Disconnected && m_relay == null)
                    Com.EltaNex.Common.Global.PeerMonitor.ChangeRelayState(new RelayStateEventArgs(m_relay, newState, Com.EltaNex.Common.Localization.LocalizedString.Get("Message.NoRelayFound")));
                else if (!String.IsNullOrEmpty(message))
                    Com.EltaNex.Common.Global.PeerMonitor.ChangeRelayState(new RelayStateEventArgs(m_relay, newState, message));
                else
                    Com.EltaNex.Common.Global.PeerMonitor.ChangeRelayState(new RelayStateEventArgs(m_relay, newState));

                state = newState;
            }
            return true;
        }

        /// <summary>
        /// An empty id throws. Persisted properties, including Enabled, are loaded through
        /// Initializer.LoadState. The id is stored as the sender in every header, and a running
        /// service tears down and reconnects so that it announces the new id.
        /// </summary>
        public static void InitConnection(Guid LocId)
        {
            if (LocId == Guid.Empty)
                throw new ArgumentNullException();

            Initializer.LoadState(_singleton);
            _singleton.localId = LocId.ToByteArray();

            if (_singleton.IsRunning)
                ConfigChanged();
        }

        /// <summary>
        /// Returns true if the endpoint, proxy or credentials changed, and stores the credentials
        /// only in that case. The endpoint is set without raising a reconnect.
        /// </summary>
        public bool SetAuthProxy(ProxyType p, string server, int port, string username, string password, string AddressProxy, int PortProxy)
        {
            if (string.IsNullOrEmpty(server) || port <= 0)
                throw new ArgumentNullException();

            // SetProxy is the left operand, so it always runs and stores endpoint and proxy
            // changes even when only the credentials differ.
            var b = SetProxy(p, server, port, AddressProxy, PortProxy) || user != username || passwd != password;

            if (b)
            {
                user = username;
                passwd = password;
            }
            return b;
        }

        public bool SetProxy(ProxyType p, string server, int port, string AddressProxy, int PortProxy)
        {
            if (string.IsNullOrEmpty(server) || port <= 0)
                throw new ArgumentNullException();

            // InternalSetParams runs first and stores the endpoint whatever the proxy comparison
            // gives. A server that is not an IP literal throws FormatException.
            var b = InternalSetParams(server, port, false) || proxy != p || proxyPort != PortProxy || proxyHost != AddressProxy;
            if (b)
            {
                proxy = p;
                proxyPort = PortProxy;
                proxyHost = AddressProxy;
            }

            return b;
        }

        /// <summary>
        /// Stores relaySrv as m_relay. A non-null relay goes through InternalSetParams, which
        /// queues ConfigChanged only if the endpoint differs. A null relay keeps the old endpoint
        /// and queues ConfigChanged only when a relay was set before.
        /// </summary>
        public static bool SetParam(RelayServer relaySrv)
        {
            // With relaySrv null this is true only if m_relay was non-null: SetParam(null) after a
            // relay gives true, and a second SetParam(null) gives false. For a non-null relay the
            // value is computed but the branch below does not read it.
            bool resetConn = relaySrv != null || _singleton.m_relay == null ? (relaySrv != null && !relaySrv.IP.Equals(_singleton.serveurHost) || (relaySrv != null && relaySrv.Port != _singleton.serveurPort)) : true;
            _singleton.m_relay = relaySrv;
            if (relaySrv != null)
                return InternalSetParams(_singleton.m_relay.IP.ToString(), _singleton.m_relay.Port, true);
            else
            {
                if (resetConn)
                    ThreadPool.QueueUserWorkItem(delegate { ConfigChanged(); });
                return true;
            }
        }

        public static bool SetParam(string server, int port)
        {
            return InternalSetParams(server, port, true);
        }
        /// <summary>
        /// Accepts only an IP literal; a host name throws FormatException. Host and port are stored
        /// when either differs. With raiseChanged, ConfigChanged is queued on the thread pool, so
        /// the caller does not wait for teardown.
        /// </summary>
        private static bool InternalSetParams(string server, int port, bool raiseChanged)
        {
            if (String.IsNullOrEmpty(server) || port <= 0)
                throw new ArgumentNullException();

            IPAddress test;
            if (!IPAddress.TryParse(server, out test))
                throw new FormatException("invalid_server_ip");            
            
            
            bool value = !test.Equals(_singleton.serveurHost) || port != _singleton.serveurPort;
            if (value)
            {
                _singleton.serveurHost = test;
                _singleton.serveurPort = port;
            }            

            if (value && raiseChanged) ThreadPool.QueueUserWorkItem(delegate { ConfigChanged(); });

            return value;
        }

        /// <summary>
        /// Drops the current link (state Disconnected, queues failed back) and asks for a fresh
        /// attempt; with no pending timer, one is created with delay 0 if CanConnect.
        /// </summary>
        private static void ConfigChanged()
        {
            _singleton.CleanupConnection();

            _singleton.ScheduleConnection();
        }

        /// <summary>
        /// Builds the transport, layers TLS on it, starts the reader and sends the accept frame. On
        /// authentication failure it retries only after more than 5 failures; a missing certificate
        /// file never retries; any other error retries. isResumeConnection is cleared on every
        /// path.
        /// </summary>
        private void connectToRelay(IPEndPoint serverEP, out bool success, out Nullable<bool> shouldRetry)
        {
            if (sslStream != null)
                CleanupConnection();
            shouldRetry = null;
            try
            {
                #region Connexion socket
                proxy = ProxyType.None;
                IWebProxy proxyFromConfig = ProxyHelper.GetProxyFromConfig(mpUrl);
                Uri uri = null;
              
                // Only an http proxy whose address differs from the meeting-point URL turns on the
                // HTTP tunnel; a GetProxy error leaves uri null and the link direct.
                if (!proxyFromConfig.IsBypassed(mpUrl))
                {
                    try
                    {
                        uri = proxyFromConfig.GetProxy(mpUrl);
                    }
                    catch { }

                    if (uri != null && uri != mpUrl && uri.Scheme == "http")
                    {
                        proxy = ProxyType.HTTP;
                        proxyPort = uri.Port;
                        proxyHost = uri.Host;
                    }
                }
                switch (proxy)
                {
                    case ProxyType.HTTP:
                        // A Basic credential from the proxy configuration takes precedence over
                        // user and passwd.
                        NetworkCredential credential = proxyFromConfig.Credentials.GetCredential(uri, "Basic");
                        if (credential != null)
                            innerSocket = HttpTunnel.CreateHttpTunnel(proxyHost, proxyPort, credential.UserName, credential.Password, serverEP.Address.ToString(), serverEP.Port);
                        else
                            innerSocket = HttpTunnel.CreateHttpTunnel(proxyHost, proxyPort, user, passwd, serverEP.Address.ToString(), serverEP.Port);
                        break;
                    case ProxyType.SOCKS4:
                        ProxySocket so4 = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        so4.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(proxyHost), proxyPort);
                        so4.ProxyType = ProxyTypes.Socks4;
                        so4.ProxyUser = user;
                        so4.ProxyPass = passwd;
                        so4.Connect(serverEP);
                        innerSocket = so4;
                        break;
                    case ProxyType.SOCKS5:
                        ProxySocket so5 = new ProxySocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        so5.ProxyEndPoint = new IPEndPoint(IPAddress.Parse(proxyHost), proxyPort);
                        so5.ProxyType = ProxyTypes.Socks4;
                        so5.ProxyUser = user;
                        so5.ProxyPass = passwd;
                        so5.Connect(serverEP);
                        innerSocket = so5;
                        break;
                    // A failed direct connect throws into the general catch below, which counts a
                    // failure and asks for a retry.
                    case ProxyType.None:
                        innerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        innerSocket.Connect(serverEP);
                        break;
                    default:
                        throw new ArgumentException("invalid_args");
                }
                #endregion Connexion socket

                try
                {
                    string targetHost = @"relay.relayservice.example";
                    X509CertificateCollection certs = null;

                    // The NetworkStream owns the socket (second argument true), so closing the TLS
                    // stream also closes the socket; CleanupConnection closes innerSocket
                    // separately as well. Server certificates are checked by
                    // SSLUtils.ValidateServerCertificate.
                    sslStream = new SslClientStream(new NetworkStream(innerSocket, true),
                        targetHost,
                        true,
                        Mono.Security.Protocol.Tls.SecurityProtocolType.Default,
                        certs);
                                    sslStream.ServerCertValidationDelegate = SSLUtils.ValidateServerCertificate;
                }
                catch (AuthenticationException e)
                {
                    Console.WriteLine("Exception: {0}", e.Message);
                    if (e.InnerException != null)
                    {
                        Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
                    }
                    Console.WriteLine("Authentication failed - closing the connection.");
                    OnError_Authentification();
                    CleanupConnection();
                    success = false;
                    shouldRetry = connectionTry > 5;
                    return;
                }
                Console.WriteLine("Authentication successfull.");

                // Resets the byte count and the rate stopwatch so the throttle in OnEndSend
                // measures this link only.
                Interlocked.Exchange(ref _sent, 0);
                _rateTimer.Reset();
                // The reader is started before the accept frame is sent and first blocks in
                // WaitAcceptanceMessage; as a default thread it is a foreground thread.
                var t = new Thread(receive);
                t.Start();

                // Sends the accept frame with the extra leading id, and arms the 10 s acceptance
                // timer.
                SendAcceptMessage(true);
            }
            catch (FileNotFoundException e)
            {
                System.Diagnostics.Trace.WriteLine("!> Certificat not found: " + e);
                CleanupConnection(Com.EltaNex.Common.Localization.LocalizedString.Get(e.Message));
                OnConnectionFailed();
                OnConnectionError(Com.EltaNex.Common.Localization.LocalizedString.Get(e.Message), e);
                success = false;
                shouldRetry = false;
                return;
            }
            catch (Exception e)
            {
                string message = string.Format("Cannot connect to Relay: {0}", e.Message);
                System.Diagnostics.Trace.WriteLine(message);
                OnConnectionFailed();
                
                // The message shows the coming wait: offset 0 shows 10s, and offset 40000 gives 80
                // s, which is 60 s or more and shows as 1min 20s.
                TimeSpan x = new TimeSpan(0, 0, (m_connectionOffsetTime == 0 ? m_initOffsetTime : m_connectionOffsetTime * 2) / 1000 );
                OnConnectionError(Com.EltaNex.Common.Localization.LocalizedString.Get("Error.TryConnectRelay", string.Format(x.TotalSeconds < 60 ? "{0}s" : "{1}min {0}s", x.Seconds, x.Minutes)), e);
                success = false;
                shouldRetry = true;
                return;
            }
            finally
            {
                isResumeConnection = false;
            }
            success = true;
        }
        /// <summary>
        /// Reads the two embedded certificates and passes each to CheckAndAddCertificate.
        /// </summary>
        private static void CheckAndAddCertificates()
        {
            Byte[] rawdata;
            using (Stream resStream = System.Reflection.Assembly.GetAssembly(typeof(RalsaTix))
                    .GetManifestResourceStream("Com.EltaNex.Relay.Certs.relaySE.cer"))
            {
                rawdata = new Byte[resStream.Length];
                resStream.Read(rawdata, 0, rawdata.Length);
            }
            
            var c = new X509Certificate2(rawdata);
            CheckAndAddCertificate(c);

            using (Stream resStream = System.Reflection.Assembly.GetAssembly(typeof(RalsaTix))
                    .GetManifestResourceStream("Com.EltaNex.Relay.Certs.seca.der"))
            {
                rawdata = new Byte[resStream.Length];
                resStream.Read(rawdata, 0, rawdata.Length);
            }

            var c2 = new X509Certificate2(rawdata);
            CheckAndAddCertificate(c2);
        }

        private static void CheckAndAddCertificate(X509Certificate2 cert)
        {
            if (cert == null) return;

            // Certificates are matched by public key string, so a certificate whose key is already
            // stored is not added again.
            var store = new X509Store("SERelay", StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadWrite);
                bool found = false;
                foreach (var cerOrg in store.Certificates)
                {
                    if (cerOrg.GetPublicKeyString() == cert.GetPublicKeyString())
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                store.Add(cert);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Build header: 40 bytes
        /// </summary>
        public static void BuildHeader(Byte[] buffer, ref int offset, Guid tpid, int type, int length)
        {
            // Writes length (4 bytes), destination id (16), type (4) and localId as sender (16),
            // advancing offset by 40. The check needs HEAD_SIZE + 4 = 40 free bytes: a 100-byte
            // buffer accepts offsets up to 60. BitConverter writes in the machine's byte order.
            if (buffer.Length < offset + HEAD_SIZE + 4)
                throw new Exception("Buffer too small");

            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, buffer, offset, 4);
            offset += 4;

            Buffer.BlockCopy(tpid.ToByteArray(), 0, buffer, offset, 16);
            offset += 16;

            Buffer.BlockCopy(BitConverter.GetBytes(type), 0, buffer, offset, 4);
            offset += 4;

            Buffer.BlockCopy(RalsaTix._singleton.localId, 0, buffer, offset, 16);
            offset += 16;
        }

        /// <summary>
        /// Builds the opening frame: with sendMyID, a leading 16-byte local id, then a 40-byte
        /// header with length 16, destination and sender both localId and type CONNECTION_READY,
        /// then a random 16-byte Guid as body, 72 bytes in all (56 without the leading id). The
        /// whole build and enqueue runs under the send-queue lock.
        /// </summary>
        private void SendAcceptMessage(bool sendMyID)
        {            
            lock (_sendQueue)
            {
                byte[] buffer = new byte[16 + 4 + 16 + 4 + 16 + (sendMyID ? 16 : 0)];
                int offset = 0;
                if (sendMyID)
                {
                    Buffer.BlockCopy(localId, 0, buffer, offset, 16);
                    offset += 16;
                }
                Buffer.BlockCopy(BitConverter.GetBytes(16), 0, buffer, offset, 4);
                offset += 4;
                Buffer.BlockCopy(localId, 0, buffer, offset, 16);
                offset += 16;

                Buffer.BlockCopy(BitConverter.GetBytes((int)MsgTypes.CONNECTION_READY), 0, buffer, offset, 4);
                offset += 4;

                Buffer.BlockCopy(localId, 0, buffer, offset, 16);
                offset += 16;

                Buffer.BlockCopy(Guid.NewGuid().ToByteArray(), 0, buffer, offset, 16);

                // Frames left from an earlier link are failed back to their callbacks when both
                // queues still hold some.
                if (_sendQueue.Count != 0 && _highPriorityQueue.Count != 0)
                {
                    Trace.WriteLine("!> Queues not empty");
                    CleanupQueues();
                }

                RelayMessage rm = new RelayMessage(buffer, 0, buffer.Length);
                BeginSend(rm, true);

                if (_acceptanceTimer != null)
                {
                    _acceptanceTimer.Dispose();
                }
                // Fires once after 10 s; a previous timer is disposed first, so only the latest
                // link is watched.
                _acceptanceTimer = new Timer(AcceptanceTimer, null, 10000, Timeout.Infinite);
            }
        }

        private Timer _acceptanceTimer = null;

        private void AcceptanceTimer(object timerState)
        {
            try
            {
                // Only Communication means the acceptance has not been processed; Connected, set
                // by ProcessAcceptanceMessage, leaves the stream alone.
                if (this.state == RelayState.Communication)
                {
                    sslStream.Dispose();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> AccTmr: " + e);
            }
            finally
            {
                _acceptanceTimer.Dispose();
                _acceptanceTimer = null;
            }
        }

        /// <summary>
        /// Instance event with this as sender, unlike the static events above.
        /// </summary>
        private void OnConnectionError(string msg, Exception ex)
        {
            if (this.ConnectionError != null)            
                this.ConnectionError(this, new MonitorErrorArgs(msg, ex));
        }

        /// <summary>
        /// Send message to peer. Uses relay to tunnel message
        /// </summary>
        /// <param name="m">Message</param>
        /// <param name="offset">Message offset</param>
        /// <param name="count">Number of bytes</param>
        /// <param name="id">guilaid of peer</param>
        /// <param name="cb"></param>
        /// <param name="ar"></param>
        public bool BeginSendTo(byte[] m, int offset, int count, Guid id, AsyncCallback cb, Object ar)
        {                        
            // A send to the local peer id reports success without any traffic.
            if (id == Data.PeerId)
                return true;

            // Out-of-range arguments or an empty destination return false and queue nothing.
            if (m == null || m.Length < offset + count || id == Guid.Empty)
                return false;

            // At least RELAY_MOY_BUF_SIZE bytes are allocated while only count + 40 are marked as
            // the frame: count 100 gives a 4096-byte buffer with 140 used, and count 5000 gives
            // exactly 5040.
            int l = (count + HEAD_SIZE + 4) > RELAY_MOY_BUF_SIZE ? (count + HEAD_SIZE + 4) : RELAY_MOY_BUF_SIZE;
            Byte[] buffer = new Byte[l];

            Buffer.BlockCopy(BitConverter.GetBytes(count), 0, buffer, 0, 4);
            Buffer.BlockCopy(id.ToByteArray(), 0, buffer, 4, 16);
            Buffer.BlockCopy(BitConverter.GetBytes((int)MsgTypes.DATA), 0, buffer, 20, 4);

            Buffer.BlockCopy(RalsaTix._singleton.localId, 0, buffer, 24, 16);

            // The payload starts at FULL_HEAD_SIZE, after a header written here with the same
            // field order as BuildHeader.
            Buffer.BlockCopy(m, offset, buffer, FULL_HEAD_SIZE, count);

            RelayMessage rm = new RelayMessage(buffer, 0, count + HEAD_SIZE + 4, cb, ar);

            // Queued as high priority; cb and ar go with the RelayMessage, which runs the
            // callbacks when its write ends or the queues are cleared.
            return RalsaTix.Instance.BeginSend(rm, true);
        }

        /// <summary>
        /// Envoi d'un message via le relay de façon asynchrone.
        /// </summary>
        /// <param name="msg">Le message envoyé</param>
        public bool BeginSend(RelayMessage msg, bool highPriority)
        {
            // Queues msg and starts a write if none is in flight. A null msg is OnEndSend's
            // continuation, which starts the next write while activeSend is still 1. It returns
            // true when msg was queued behind an active write or a write was started, and false
            // when there is no stream or nothing to send. With no stream, msg is not queued.
            if (sslStream == null)
                return false;

            RelayMessage _sendingBufferBegin;

            bool tryLock;

            lock (_sendQueue)
            {
                if (msg != null)
                {
                    if (highPriority) _highPriorityQueue.Enqueue(msg);
                    else _sendQueue.Enqueue(msg);
                }
                if (msg != null && activeSend > 0)
                    return true;

                if (_sendQueue.Count == 0 && _highPriorityQueue.Count == 0)
                    return false;

                if (sslStream == null)
                    return false;

                // Dequeue and the flag change happen under the send-queue lock, so two callers
                // cannot both start a write.
                _sendingBufferBegin = ImprovedMsgDequeue();

                // activeSend stays 1 across chained writes; OnEndSend, CleanupQueues or the
                // failure paths reset it.
                Interlocked.Exchange(ref activeSend, 1);
            }
            if (!_rateTimer.IsRunning) _rateTimer.Start();
            Console.Out.Write("*");
            if (sslStream == null)
                return false;
            // Waits up to 200 ms for the lock that receive and CleanupConnection also take on
            // sslStream, and releases it only if it was taken.
            tryLock = Monitor.TryEnter(sslStream, 200);
            try
            {
                sslStream.BeginWrite(_sendingBufferBegin.Buffer, _sendingBufferBegin.Offset, _sendingBufferBegin.Count, _endSendCallback, _sendingBufferBegin);
            }
            finally
            {
                if (tryLock)
                    Monitor.Exit(sslStream);
            }
            return true;
        }

        /// <summary>
        /// Packs one body-less ONLINE header per peer back to back, marking each peer relayable in
        /// PeerMonitor first; 3 peers send 120 bytes from a 4096-byte buffer. A null or empty list
        /// sends nothing and returns true.
        /// </summary>
        public bool SendOnlines(List<Guid> peersId)
        {
            if (peersId == null || peersId.Count == 0)
                return true;
            int l = (peersId.Count * FULL_HEAD_SIZE > RELAY_MOY_BUF_SIZE) ? (peersId.Count * FULL_HEAD_SIZE) : RELAY_MOY_BUF_SIZE;
            Byte[] buffer = new Byte[l];
            int offset;
            for (int i = 0; i < peersId.Count; i++)
            {
                PeerMonitor.CanRelayPeer(peersId[i]);
                Console.Out.Write(" :) ");
                offset = FULL_HEAD_SIZE * i;
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, offset, 4);
                Buffer.BlockCopy(peersId[i].ToByteArray(), 0, buffer, offset + 4, 16);
                Buffer.BlockCopy(BitConverter.GetBytes((int)MsgTypes.ONLINE), 0, buffer, offset + 20, 4);
                Buffer.BlockCopy(RalsaTix._singleton.localId, 0, buffer, offset + 24, 16);
            }

            RelayMessage rm = new RelayMessage(buffer, 0, peersId.Count * FULL_HEAD_SIZE, null, null);
            return RalsaTix.Instance.BeginSend(rm, true);
        }

        /// <summary>
        /// A single 40-byte KEEP_ALIVE header with length 0 addressed to pid; an empty pid sends
        /// nothing and reports true.
        /// </summary>
        public bool SendKA(Guid pid)
        {
            if (pid == Guid.Empty)
                return true;

            Byte[] buffer = new Byte[RELAY_MOY_BUF_SIZE];
            Console.Out.Write(" {...} ");
            int offset = 0;
            Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, offset, 4);
            Buffer.BlockCopy(pid.ToByteArray(), 0, buffer, offset + 4, 16);
            Buffer.BlockCopy(BitConverter.GetBytes((int)MsgTypes.KEEP_ALIVE), 0, buffer, offset + 20, 4);
            Buffer.BlockCopy(RalsaTix._singleton.localId, 0, buffer, offset + 24, 16);

            RelayMessage rm = new RelayMessage(buffer, 0, FULL_HEAD_SIZE, null, null);
            return RalsaTix.Instance.BeginSend(rm, true);
        }

        /// <summary>
        /// The caller holds the send-queue lock and has seen a non-empty queue. It takes the first
        /// message, high priority first, then appends following messages into it while TryAppend
        /// accepts them. It keeps drawing from the high-priority queue while that queue has items
        /// and stops at the first refusal, so order within each queue is kept.
        /// </summary>
        private RelayMessage ImprovedMsgDequeue()
        {
            RelayMessage msg;

            if (_highPriorityQueue.Count > 0) msg = _highPriorityQueue.Dequeue();
            else msg = _sendQueue.Dequeue();

            while (true)
            {
                RelayMessage msgTmp;

                if (_highPriorityQueue.Count > 0)
                {
                    msgTmp = _highPriorityQueue.Peek();

                    if (!msg.TryAppend(msgTmp))
                        break;

                    _highPriorityQueue.Dequeue();
                }
                else if (_sendQueue.Count > 0)
                {
                    msgTmp = _sendQueue.Peek();

                    if (!msg.TryAppend(msgTmp))
                        break;

                    _sendQueue.Dequeue();
                }
                else
                    break;
            }

            return msg;
        }

        // must clear activeSend flag
        private void OnEndSend(IAsyncResult ar)
        {
            bool clear = true;
            RelayMessage msg = (RelayMessage)ar.AsyncState;

            try
            {
                if (sslStream == null)
                {
                    clear = false;
                    return;
                }

                sslStream.EndWrite(ar);

                msg.InvokeCallbacks(ar.IsCompleted);
                Interlocked.Add(ref _sent, msg.Count);
                // With _speed 51200 B/s, 102400 bytes sent in 1000 ms is a rate of 102400, above
                // the cap, so it sleeps (2000 - 1000) / 20 = 50 ms. An elapsed time of 0 counts as
                // over the cap, which also avoids dividing by zero.
                if (_speed > 0 && (_rateTimer.ElapsedMilliseconds == 0 || ((_sent * 1000 / _rateTimer.ElapsedMilliseconds) > _speed)))
                {
                    Thread.Sleep((int)((_sent * 1000 / _speed - _rateTimer.ElapsedMilliseconds) / 20));
                }
            }
            catch (Exception ex)
            {
                bool lostActive = true;
                try
                {
                    if (m_running)
                        System.Diagnostics.Trace.WriteLine(string.Format(" > Error in OnSend: {0} ", ex));
                    msg.InvokeCallbacks(false);

                    lostActive = state == RelayState.Connected;
                    CleanupConnection();
                }
                catch { }
                ScheduleConnection(2000, 1);
                OnError_Sending();
                if (!lostActive) OnConnectionFailed();
                clear = false;
                return;

            }
            finally
            {
                // clear is false on the error and no-stream paths, and the flag is dropped there
                // so a later BeginSend can start a write; on success it stays set for the chained
                // write.
                if (!clear)
                {
                    lock (_sendQueue)
                    {
                        Interlocked.Exchange(ref activeSend, 0);
                    }
                    if (_rateTimer.IsRunning) _rateTimer.Stop();
                }
            }

            try
            {
                // BeginSend(null) returns false when both queues are empty or the stream is gone;
                // the flag is then dropped and the stopwatch stopped.
                if (!BeginSend(null, false))
                {
                    lock (_sendQueue)
                    {
                        Interlocked.Exchange(ref activeSend, 0);
                    }
                    if (_rateTimer.IsRunning) _rateTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                lock (_sendQueue)
                {
                    Interlocked.Exchange(ref activeSend, 0);
                }
                if (_rateTimer.IsRunning) _rateTimer.Stop();
                System.Diagnostics.Trace.WriteLine(string.Format(" > Error in continuing Sending: {0} ", ex));
            }
        }

        private readonly AsyncCallback _endSendCallback;

        /// <summary>
        /// _sendQueue also serves as the lock for both queues and for changes to activeSend.
        /// </summary>
        private readonly BlockingQueue<RelayMessage> _sendQueue;
        private readonly Queue<RelayMessage> _highPriorityQueue;
        /// <summary>
        /// 1 while a write is in flight, 0 otherwise.
        /// </summary>
        private int activeSend = 0;
        private readonly Stopwatch _rateTimer = new Stopwatch();
        private long _sent = 0;
        /// <summary>
        /// Send cap in bytes per second, 51200; a value of 0 or less turns the throttle off.
        /// </summary>
        private int _speed = 1024 * 50; //50 Ko/s

        /// <summary>
        /// Reader thread. It first requires the acceptance frame, then reads a 40-byte header and
        /// its body for each frame while m_running. A frame for another id goes to
        /// DestinationNotAvailable; a zero-length frame for this peer is DISCONNECT_ME or ONLINE
        /// control; a non-empty frame for this peer becomes MessageReceived with the sender id. Any
        /// exception ends the loop.
        /// </summary>
        private void receive()
        {
            byte[] head = new byte[FULL_HEAD_SIZE];
            // Starts at 50 KB and grows to fit longer bodies, up to the 256 KB cap checked below;
            // it is never shrunk.
            byte[] buffer = new byte[1024 * 50]; // 50 ko

            byte[] buf = new byte[16];

            bool tryLock = false;
            Guid peer;
            int length;
            int type;
            Guid guilaid = Guid.Empty;
            try
            {
                WaitAcceptanceMessage(head, buffer);

                for (; m_running; )
                {
                    // Header fields: length at 0, destination at 4, type at 20, sender at 24, as
                    // BuildHeader writes them.
                    if (!SSLUtils.SecureSSLRead(sslStream, head, 0, FULL_HEAD_SIZE))
                        throw new RelayException("No more head to read");
                    tryLock = Monitor.TryEnter(sslStream, 100);
                    try
                    {
                        length = BitConverter.ToInt32(head, 0);

                        Buffer.BlockCopy(head, 4, buf, 0, 16);
                        guilaid = new Guid(buf);

                        type = BitConverter.ToInt32(head, 20);

                        Buffer.BlockCopy(head, 24, buf, 0, 16);
                        peer = new Guid(buf);

                        // A repeated acceptance frame is consumed here, before the length check
                        // and without updating m_lastReceived.
                        if (guilaid == Data.PeerId && peer == guilaid && type == (int)MsgTypes.CONNECTION_READY)
                        {
                            ProcessAcceptanceMessage(buffer, length);
                            continue;
                        }

                        // A length below 0 or above 262144 bytes ends the link through the catch
                        // below.
                        if (length < 0 || length > (256 * 1024))
                            throw new Exception("content_null_or_too_big");

                        Interlocked.Exchange(ref m_lastReceived, DateTime.Now.Ticks);

                        /* get the rest of the packet */
                        if (length > buffer.Length)
                            buffer = new byte[length];

                        if (length > 0)
                        {
                            if (!SSLUtils.SecureSSLRead(sslStream, buffer, 0, length))
                                throw new RelayException("No more content to read");
                        }
                    }
                    finally
                    {
                        if (tryLock)
                            Monitor.Exit(sslStream);
                    }

                    if (length == 0)
                    {
                        if (guilaid == Data.PeerId && type == (int)MsgTypes.DISCONNECT_ME)
                        {
                            PeerMonitor.MustNotRelayPeer(peer);
                            OnConnectionLost(peer);
                        }
                        else if (guilaid == Data.PeerId && type == (int)MsgTypes.ONLINE)
                        {
                            // ONLINE for a peer PeerMonitor does not know is ignored.
                            if (PeerMonitor.IsKnown(peer))
                            {
                                PeerMonitor.CanRelayPeer(peer);
                                if (PeerConnection != null) PeerConnection.Invoke(peer, System.EventArgs.Empty);
                            }
                        }
                        else if (guilaid != Data.PeerId)
                        {
                            // Header-only frames for another id are reported with an empty payload
                            // copy.
                            OnDestinationNotAvailable(guilaid, buffer, length);
                        }
                    }
                    else if (guilaid != Data.PeerId)
                    {
                        OnDestinationNotAvailable(guilaid, buffer, length);
                    }
                    else
                    {
                        // message received                        
                        OnMessageReceived(peer, buffer, length);
                    }
                }
            }
            catch (Exception e)
            {
                if (m_running)
                    System.Diagnostics.Trace.WriteLine(string.Format("Error while waiting messages - lock {0}: {1}", tryLock, e));
                // With the stream already gone, stop or another cleanup has handled the link, so
                // nothing is rescheduled.
                if (sslStream != null)
                {
                    try
                    {
                        CleanupConnection();
                        OnConnectionLost(guilaid);
                        OnError_Receving();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Error while Cleanup when receiving: {0}", ex));
                    }

                    // cnxReset becomes ScheduleConnection's second argument, which marks the 2 s
                    // retry as a resume.
                    bool cnxReset = e is RelayException || e.GetType().Name == "Mono.Security.Protocol.Tls.TlsException" || SSLUtils.IsConnectionResetByPeerEx(e);
                    ScheduleConnection(2000, cnxReset ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// The first frame must have destination and sender both equal to Data.PeerId, type
        /// CONNECTION_READY and a length that fits the buffer; anything else throws, and receive
        /// turns that into cleanup and a reconnect.
        /// </summary>
        private void WaitAcceptanceMessage(byte[] head, byte[] buffer)
        {
            if (!SSLUtils.SecureSSLRead(sslStream, head, 0, FULL_HEAD_SIZE))
                throw new Exception("No more head to read for acceptance");

            int length = BitConverter.ToInt32(head, 0);
            if (length > buffer.Length)
                throw new Exception("invalid_acceptance_content");
            byte[] x = new byte[16];

            Buffer.BlockCopy(head, 4, x, 0, 16);
            Guid peerID = new Guid(x);

            int type = BitConverter.ToInt32(head, 20);

            Buffer.BlockCopy(head, 24, x, 0, 16);
            Guid guilaid = new Guid(x);

            if (peerID == Data.PeerId && guilaid == Data.PeerId && type == (int)MsgTypes.CONNECTION_READY)
            {
                ProcessAcceptanceMessage(buffer, length);
            }
            else
                throw new Exception("invalid_acceptance_head");
        }

        /// <summary>
        /// Marks the link Connected, credits the port kind used, resets the failure count and
        /// disposes the timer, so later failures create a fresh one. It then reads the acceptance
        /// body. wasNotCommunicating is true only on the first acceptance of a link, so the peer
        /// list is announced once; a repeated acceptance only re-reads its body.
        /// </summary>
        private void ProcessAcceptanceMessage(byte[] buffer, int length)
        {
            bool wasNotCommunicating = UpdateState(RelayState.Connected, false);

            if (m_isSSLPort) m_SSLConnection++; else m_connection++;
            connectionTry = 0;
            if (m_scheduledReconnection != null)
            {
                m_scheduledReconnection.Dispose();
                m_scheduledReconnection = null;
            }
            if (!SSLUtils.SecureSSLRead(sslStream, buffer, 0, length))
                throw new Exception("No more acceptance content to read");
            if (wasNotCommunicating) SendOnlines(PeerMonitor.Peers);
        }

        /// <summary>
        /// Static entry points that forward to the singleton.
        /// </summary>
        public static void Start()
        {
            _singleton.start();
        }

        public static void Stop()
        {
            _singleton.stop();
        }

        /// <summary>
        /// Does nothing if already running or Disabled; otherwise it marks the service running and
        /// schedules an attempt after releasing the lock.
        /// </summary>
        private void start()
        {
            using (new WriterLock(m_rwl))
            {
                if (m_running || state == RelayState.Disabled) return;
                m_running = true;
            }
            this.ScheduleConnection();
        }

        /// <summary>
        /// m_running is cleared first, so the receive loop and CanConnect see it before the link is
        /// torn down.
        /// </summary>
        private void stop()
        {
            using (new WriterLock(m_rwl))
            {
                if (!m_running) return;
                m_running = false;
            }
            CleanupConnection();
        }

        #region Méthodes privées

        private void CleanupConnection()
        {
            CleanupConnection(null);
        }
        /// <summary>
        /// Publishes Disconnected, with the message if any, then flushes and closes the TLS stream
        /// under its lock and closes the socket. The finally block then clears both references, the
        /// last-received stamp and the queues, failing pending callbacks. Each step swallows its
        /// own errors, so the reset in finally runs.
        /// </summary>
        private void CleanupConnection(string message)
        {
            try { this.UpdateState(RelayState.Disconnected, message, false); }
            catch { }
            try
            {
                if (sslStream != null)
                {
                    lock (sslStream)
                    {
                        try
                        {
                            if (sslStream.CanWrite) sslStream.Flush();
                        }
                        catch { }
                        sslStream.Close();
                    }
                }
                if(innerSocket != null) innerSocket.Close();
            }
            catch { }
            finally
            {
                sslStream = null;
                innerSocket = null;
                m_lastReceived = 0;
                CleanupQueues();
            }
        }

        /// <summary>
        /// Fails each queued message's callbacks with false, drops the in-flight flag and stops the
        /// rate stopwatch, all under the send-queue lock.
        /// </summary>
        void CleanupQueues()
        {
            lock (_sendQueue)
            {
                while (_sendQueue.Count > 0)
                {
                    try
                    {
                        _sendQueue.Dequeue().InvokeCallbacks(false);
                    }
                    catch { }
                }
                while (_highPriorityQueue.Count > 0)
                {
                    try
                    {
                        _highPriorityQueue.Dequeue().InvokeCallbacks(false);
                    }
                    catch { }
                }
                Interlocked.Exchange(ref activeSend, 0);
                if (_rateTimer.IsRunning) _rateTimer.Stop();
            }
        }
        #endregion Méthodes privées

        #region Constants

        /// <summary>
        /// HEAD_SIZE leaves out the 4-byte length field: 16 + 4 + 16 = 36; FULL_HEAD_SIZE adds it
        /// back to give 40.
        /// </summary>
        private const int HEAD_SIZE = 36;
        public const int FULL_HEAD_SIZE = 40;
        /// <summary>
        /// Minimum allocation for outgoing frame buffers in BeginSendTo, SendOnlines and SendKA.
        /// </summary>
        public const int RELAY_MOY_BUF_SIZE = 4 * 1024; // lorsqu'on peut on envoi par bloc de 4ko
        #endregion Constants

        /// <summary>
        /// WaitCallback for Connect's no-endpoint path; it reruns the network-change logic, which
        /// does not read its null arguments.
        /// </summary>
        private void w(object b)
        {
            NetworkChange_NetworkAvailabilityChanged(null, null);
        }

        /// <summary>
        /// Both are set by connectToRelay and nulled by CleanupConnection. sslStream being non-null
        /// is the test for a live link, and the stream object is the lock shared by the reader, the
        /// writer and cleanup.
        /// </summary>
        private Socket innerSocket;
        private SslClientStream sslStream;        
        private WaitCallback wait;
    }
}
