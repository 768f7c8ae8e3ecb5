/*
 * Coordinates peer-to-peer content transfers on top of a MonoTorrent-based FileShareEngine.
 * Contents are tracked by content Guid in three tables guarded by one ReaderWriterLock: preparing
 * (small or property-less contents fetched as one message), downloading (torrent managers being
 * filled) and uploading (complete managers being seeded). An ordered Guid list serves as the work
 * queue of a background guard thread, woken through Monitor.Pulse on that list. DownloadFile and
 * incoming announces create entries through LoadFileShare, while engine events move contents
 * between tables, adjust interlocked slot counters and stop managers on the thread pool. Start
 * must run before the queue is processed; Stop ends the guard thread and disposes the engine.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net.Sockets;

using System.IO;
using System.Threading;
using System.Diagnostics;


using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Exceptions;

using Com.EltaNex.Common.FileTransfer;
using SEInterfaces;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.P2P;
using Com.EltaNex.Common.P2P;

using Com.DrareNor.Common.P2P;

using MonoTorrent;
using MonoTorrent.Client;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Client.PeerMessages;
using MonoTorrent.Client.Managers;
using MonoTorrent.Common;
using Com.EltaNex.Relay;
using System.ComponentModel;
using MonoTorrent.BEncoding;

namespace Com.EltaNex.Common.P2P
{
    using Logger = MonoTorrent.Client.Logger; // namespace Com.EltaNex.Logger (005) shadows the engine's log
    [ConfigTypeName("P2PNet")]
    public class UniCastTransferManager : IInitializable
    {
        public static int MAX_PACKET_LENGTH = 10240;

        /// <summary>
        /// Size threshold in bytes. DownloadFile sends any content whose expected size is at most
        /// 16384, or that has no properties, down the preparing path (one message from a group
        /// member) instead of a torrent. The guard thread applies the same test to choose between
        /// asking a peer directly and handing the item to ASyncDownload.
        /// </summary>
        public static int MAX_PIECE_LENGTH = 16384;

        /// <summary>
        /// Slot caps for counted uploads and downloads. Counters are always incremented first with
        /// Interlocked and decremented back when the new value passes the cap: with 5 uploads
        /// counted, a sixth claim reads 6, exceeds 5 and is undone to 5.
        /// </summary>
        private static readonly int MAX_UPLOAD_SLOT = 5;
        private static readonly int MAX_DOWNLOAD_SLOT = 4;

        /// <summary>
        /// Fallback speed that SetValue applies to a bandwidth key when it is given a null value;
        /// the unit is whatever the engine settings use.
        /// </summary>
        private static readonly int DEFAULT_MAX_SPEED = 500;


#region config keymanagment

        /// <summary>
        /// The keys exposed through the configuration interface; GetValue and SetValue switch on
        /// exactly these strings.
        /// </summary>
        private static readonly String[] _propKeys
            = new String[] { "Port", "UploadBW", "DownloadBW" };

        /// <summary>
        /// Returns a fresh copy on each call, so callers can change the list without touching the
        /// shared static array.
        /// </summary>
        public List<String> GetPropertyKeys()
        {
            return new List<string>(_propKeys);
        }

        /// <summary>
        /// Reads the live engine settings on every call rather than a cached copy. Any key outside
        /// the three known ones throws NotSupportedException.
        /// </summary>
        public String GetValue(String key)
        {
            Assert.IsValid(key);

            switch (key)
            {
                case "Port":
                    return m_fse.Settings.ListenPort.ToString();
                case "UploadBW":
                    return m_fse.Settings.GlobalMaxUploadSpeed.ToString();
                case "DownloadBW":
                    return m_fse.Settings.GlobalMaxDownloadSpeed.ToString();
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses before changing anything: a non-null value that is not an integer throws
        /// FormatException and leaves settings untouched. A null value means default: Port stays as
        /// it is, while UploadBW and DownloadBW fall back to DEFAULT_MAX_SPEED. Bandwidth keys also
        /// push the new global value to every torrent manager already in the engine.
        /// </summary>
        public void SetValue(String key, String value)
        {
            Assert.IsValid(key);

            // Stays -1 only when value is null, and then no branch reads it.
            int intvalue = -1;

            if (value != null && !Int32.TryParse(value, out intvalue))
                throw new FormatException();

            ITorrentManager man;
            Exception ex;

            switch (key)
            {
                case "Port":
                    if (value != null)
                    {
                        m_fse.Settings.ListenPort = intvalue;
                    }
                    break;
                case "UploadBW":
                    // Example: SetValue("UploadBW", "200") stores 200 globally and then on each
                    // manager; SetValue("UploadBW", null) stores 500. If the loop throws partway,
                    // the global value keeps the new setting and the error is only traced.
                    m_fse.Settings.GlobalMaxUploadSpeed = (value != null) ? intvalue : DEFAULT_MAX_SPEED;
                    try
                    {
                        foreach (ITorrentManager fsm in m_fse.Torrents)
                        {
                            man = fsm;
                            man.Settings.MaxUploadSpeed = m_fse.Settings.GlobalMaxUploadSpeed;
                        }
                    }
                    catch (Exception exc)
                    {
                        ex = exc;
                        System.Diagnostics.Trace.WriteLine("!> Set UBW: " + ex);
                    }
                    break;
                case "DownloadBW":
                    // Same pattern as the upload branch, applied to download speed; a failure
                    // while updating managers is traced and not rethrown.
                    m_fse.Settings.GlobalMaxDownloadSpeed = (value != null) ? intvalue : DEFAULT_MAX_SPEED;
                    try
                    {
                        foreach (ITorrentManager fsm in m_fse.Torrents)
                        {
                            man = fsm;
                            man.Settings.MaxDownloadSpeed = m_fse.Settings.GlobalMaxDownloadSpeed;
                        }
                    }
                    catch (Exception exc)
                    {
                        ex = exc;
                        System.Diagnostics.Trace.WriteLine("!> Set DBW: " + ex);
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Every key, including the port, is reported as persistent.
        /// </summary>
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

        /// <summary>
        /// Has no child initializables to walk.
        /// </summary>
        public List<IInitializable> GetIInitializableList()
        {
            return null;
        }

        public String Name
        {
            get { return "P2PNet"; }
        }

#region Event Handling
        private event EventHandler<PropertyChangeEventArgs> m_propertyChanged;
        public event EventHandler<PropertyChangeEventArgs> PropertyChanged
        {
            add
            {
                m_propertyChanged = (EventHandler<PropertyChangeEventArgs>)Delegate.Combine(m_propertyChanged, value);
            }
            remove
            {
                m_propertyChanged = (EventHandler<PropertyChangeEventArgs>)Delegate.Remove(m_propertyChanged, value);
            }
        }

        /// <summary>
        /// Raised with document id, content id and an integer percentage by man_PieceHashed and
        /// monitor_Progress; both handlers return early when nothing is subscribed.
        /// </summary>
        public event FileTransfertVariationHandler FileFragmentWritten;
#endregion

#endregion

#region properties
        private readonly ISynchroService m_iss;
        private readonly ITransferInfoProvider m_itip;

        /// <summary>
        /// Engine obtained from BTServiceSingleton in the constructor; all load, start, stop and
        /// remove calls go through it.
        /// </summary>
        private readonly FileShareEngine m_fse;
        private readonly SEP2PConnectionManager m_cm;

        /// <summary>
        /// Thread running GuardFileTransfer. m_run is its loop condition and is changed only under
        /// lock(this) in Start and Stop.
        /// </summary>
        private Thread m_ft_guard;
        private bool m_run = false;

        /// <summary>
        /// Slot counters changed through Interlocked. They count claimed slots, not table entries,
        /// so they can differ from the dictionary counts; Dump prints both side by side.
        /// </summary>
        private int m_active_download=0;
        private int m_active_upload =0;

        /// <summary>
        /// Guards the three dictionaries. m_ordered_transfer is additionally guarded by its own
        /// monitor, which also carries the wake-up signal for the guard thread.
        /// </summary>
        private readonly ReaderWriterLock m_shareLock = new ReaderWriterLock();


        /// <summary>
        /// Complete managers being seeded, keyed by content id; filled by LoadFileShare for
        /// complete contents and by m_fse_DownloadComplete when a download finishes within the
        /// upload cap.
        /// </summary>
        private readonly Dictionary<Guid, FileShareManager> m_uploading = new Dictionary<Guid, FileShareManager>();
        /// <summary>
        /// Contents being fetched through a torrent manager, keyed by content id; entries are added
        /// only by LoadFileShare when a callback is given.
        /// </summary>
        private readonly Dictionary<Guid, DownloadingItem> m_downloading = new Dictionary<Guid, DownloadingItem>();
        /// <summary>
        /// Queue of content ids in order of arrival. The guard thread scans it newest first to
        /// issue requests and forward from a chosen index to start downloads; ids found in neither
        /// the downloading nor the preparing table are dropped by that scan.
        /// </summary>
        private readonly List<Guid> m_ordered_transfer = new List<Guid>();

        /// <summary>
        /// Contents not yet backed by a torrent manager: either too small for one, or still waiting
        /// for their transfer properties.
        /// </summary>
        private readonly Dictionary<Guid, PreparingItem> m_preparing = new Dictionary<Guid, PreparingItem>();

        /// <summary>
        /// Per-content request state for the preparing path: the callback to notify, the transfer
        /// properties, the peers already asked, how many distinct peers were asked, whether a
        /// payload is being processed, and when the last request went out.
        /// </summary>
        private class PreparingItem
        {
            public readonly IFileTransferCallback Callback;

            private Dictionary<String, Object> _props = null;
            
            public PreparingItem(IFileTransferCallback cb, Dictionary<String, Object> props)
            {
                Callback = cb;
                _props = props;
            }

            /// <summary>
            /// The setter never lowers information: null is ignored, and a non-null dictionary
            /// replaces the current one only when none is set or it has more entries. Example:
            /// current 3 entries, offered 2, the current set is kept; offered 5, it is replaced.
            /// The getter returns null until a first dictionary is accepted.
            /// </summary>
            public Dictionary<String, Object> Properties
            {
                get { return _props; } 
                set {
                    // Ne remplir que si l'ensemble est plus complet
                    if (value != null && (_props == null || _props.Count<value.Count))
                        _props = value; 
                }
            }

            /// <summary>
            /// Peers already asked for this content; handed to TryGetRandomGroupMember together
            /// with Try when the guard thread picks the next peer.
            /// </summary>
            private readonly List<Guid> _requestedPeerIds
                = new List<Guid>();
            
            public List<Guid> RequestedPeerIds
            {
                get { return _requestedPeerIds; }
            }

            /// <summary>
            /// Write-only marker of a request. A non-empty id not yet in the list is appended and
            /// bumps Try; an id already present returns early without touching the timestamp.
            /// Guid.Empty skips the list and only stamps the request time, which the guard uses
            /// before asking for properties.
            /// </summary>
            public Guid RequestedPeerId
            {
                set {
                    if (value != Guid.Empty)
                    {
                        if (_requestedPeerIds.Contains(value))
                        {
                            // Item already in the list ... :( !!
                            return;
                        }
                        _requestedPeerIds.Add(value);
                        Interlocked.Increment(ref _try);
                    }

                    Interlocked.Exchange(ref _lastRequest, DateTime.Now.Ticks);
                }
            }
            

            /// <summary>
            /// Empties the asked-peer list but keeps Try, so the attempt count keeps growing across
            /// rounds.
            /// </summary>
            public void ClearRequestedIds() {
                _requestedPeerIds.Clear();
            }

            /// <summary>
            /// Count of distinct peers asked, updated through Interlocked; it is never reset.
            /// </summary>
            private int _try = 0;
            public int Try { get { return _try; } }

            /// <summary>
            /// Set while a received payload is checked and written. While true the guard skips the
            /// item, and CannotSend and NewVersionInfoReceived leave it as it is; it goes back to
            /// false when the payload is rejected or writing fails.
            /// </summary>
            public volatile bool IsReceiving=false;

            /// <summary>
            /// DateTime.Now ticks of the last request, -1 before any request and 0 after
            /// ResetLastRequestTime. The guard compares it to 6 or 10 seconds ago, so both -1 and 0
            /// qualify for an immediate request.
            /// </summary>
            private Int64 _lastRequest = -1;
            public Int64 LastRequest { get { return _lastRequest; } }

            /// <summary>
            /// Forces the guard thread to consider the item due on its next pass.
            /// </summary>
            public void ResetLastRequestTime()
            {
                Interlocked.Exchange(ref _lastRequest, 0L);       
            }
        }


        /// <summary>
        /// A content being fetched by a FileShareManager. The callback and the properties are kept
        /// so RestartDownload can call DownloadFile again with the same inputs; Percentage is the
        /// last reported progress and Restart asks for a new download once the manager is removed.
        /// </summary>
        private class DownloadingItem
        {
            public readonly IFileTransferCallback Callback;
            public readonly FileShareManager TorrentManager;
            /// <summary>
            /// Whole percent last reported through FileFragmentWritten. NewVersionInfoReceived
            /// treats any value above zero as progress that rules out a restart.
            /// </summary>
            public int Percentage;

            private int _prepTicks;
            public readonly Dictionary<String, Object> Properties;

            private bool _restart=false;

            public DownloadingItem(IFileTransferCallback cb, Dictionary<String, Object> props, FileShareManager manager)
            {
                Callback = cb;
                TorrentManager = manager;

                _prepTicks = 0;

                Percentage = 0;

                Properties = props;
            }

            /// <summary>
            /// Reading has a side effect: it increments a tick counter and returns true, resetting
            /// the counter, once the counter reaches one. The guard thread reads it for each
            /// hashing manager to decide whether to stop the preparation.
            /// </summary>
            public bool StopPreparation
            {
                get {
                    if (++_prepTicks >= 1)
                    {
                        _prepTicks = 0;
                        return true;
                    } else
                        return false;
                }
            }


            /// <summary>
            /// Same test the guard thread applies before starting a download: a manager exists, its
            /// torrent has a positive size, and a bitfield is present. Dump uses it to flag stopped
            /// downloads.
            /// </summary>
            public bool CanBeStart{get{
                return TorrentManager!=null &&
                    TorrentManager.Torrent.Size>0 &&
                    TorrentManager.Bitfield != null;
            }}

            /// <summary>
            /// Set by NewVersionInfoReceived after the callback reference was changed;
            /// fse_FileShareRemoved reads it to queue RestartDownload.
            /// </summary>
            public bool Restart { get { return _restart; } set { _restart = value; } }
        }

        #endregion

        /// <summary>
        /// Builds the engine but does not start listening: that waits for Start. Order matters: the
        /// tracker-manager creator is registered and the settings are filled before
        /// BTServiceSingleton.Init, and the engine events are subscribed before the connection
        /// manager receives it. savePath is where contents land; the single-message path writes
        /// "&lt;ContentId&gt;.ct" there.
        /// </summary>
        public UniCastTransferManager(ISynchroService iss, ITransferInfoProvider itip, String savePath)
        {
            /// Creators
            FileShareManagerFactory.RegisterCreator(new FileShareTrackerManagerCreator(this));

            // Set up the engine for listening for incoming connections
            Logger.AddListener(new System.Diagnostics.TextWriterTraceListener(Console.Out));
            // Default port from PeerMonitor; SetValue("Port", ...) can change it later through the
            // engine settings.
            EngineSettings engineSettings = EngineSettings.DefaultSettings();
            engineSettings.ListenPort = PeerMonitor.DEFAULT_PORT;
            engineSettings.SavePath = savePath;
            
            engineSettings.TmpPath = Com.EltaNex.Common.Global.Data.IncomingDirectoryPath;
            /// Voir le Wiki.
            /// WaitForIntegrity   | Aucun    | SSL, RC4-128
            /// WaitForHandshake   | Faible   | SSL, RC4-128, RC4-40
            /// PlainTextAllowed   | Élevé    | SSL, RC4-128, RC4-40, Plaintext
            /// PlainTextPreffered | Maximal  | Plaintext, SSL, RC4-128, RC4-40
            engineSettings.MinEncryptionLevel = EncryptionType.PlainTextAllowed;

            // The event handlers attached below are the only path by which engine completions and
            // removals reach the transfer tables.
            FileShareEngine fse = BTServiceSingleton.Init(engineSettings);
            
            fse.FileShareRemoved += fse_FileShareRemoved;

            fse.DownloadComplete += m_fse_DownloadComplete;
            fse.TorrentNotTracked += m_fse_TorrentNotTracked;
            
            // The connection manager needs the engine to route peer connections to torrent
            // managers.
            m_cm = SEP2PConnectionManager.Instance;
            m_cm.RegisterFileShareEngine(fse);

            m_fse = fse;
            m_iss = iss;
            m_itip = itip;
        }

        /// <summary>
        /// Démarre le thread de gestion des transferts et l'écoute des pairs.
        /// </summary>
        public void Start()
        {
            // lock(this) serialises Start and Stop, and the m_run check makes a second Start a
            // no-op.
            lock (this)
            {
                if (m_run)
                    return;

                m_run = true;

                // The guard thread starts before listening and before peer-state events are
                // attached, so queued work can proceed as soon as peers appear.
                m_ft_guard = new Thread(GuardFileTransfer);
                m_ft_guard.Start();

                m_fse.StartListening(Data.PeerId);

                // Detached again in Stop once the engine is stopped.
                PeerMonitor.PeerStateChanged += PeerMonitor_PeerStateChanged;
            }
        }

        /// <summary>
        /// Arrête les transferts et le thread de gestion.
        /// </summary>
        public void Stop()
        {
            // The sequence is: clear m_run, wake the guard if it is blocked so it sees the flag
            // and leaves its loop, stop and dispose the engine, then wait for the thread.
            lock (this)
            {
                if (!m_run)
                    return;

                m_run = false;

                // Monitor.Pulse requires owning the monitor, hence the lock on the list; the pulse
                // wakes the guard out of its Monitor.Wait.
                if (m_ft_guard != null && m_ft_guard.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                {
                    lock (m_ordered_transfer)
                    {
                        Monitor.Pulse(m_ordered_transfer);
                    }
                }

                if (m_fse != null)
                {
                    m_fse.Stop();
                    m_fse.Dispose();

                    PeerMonitor.PeerStateChanged -= PeerMonitor_PeerStateChanged;
                }

                // Waits at most 500 ms; a thread still running after that is only traced, not
                // aborted.
                if (!m_ft_guard.Join(500))
                    Trace.WriteLine("!> FTG Not fully stopped");
            }
        }

        #region Events
        /// <summary>
        /// A null IsOnline counts as online. Offline notifications are ignored; only online peers
        /// are passed to the engine.
        /// </summary>
        private void PeerMonitor_PeerStateChanged(object sender, PeerStateEventArgs e)
        {
            if (!e.IsOnline.HasValue || e.IsOnline.Value)
            {
                if (m_fse != null)
                    m_fse.PeerOnline(e.PeerId);
            }
        }

        static void m_fse_TorrentNotTracked(object sender, CancelEventArgs cea)
        {
            FileShareManager man = sender as FileShareManager;
            if (man == null)
                return;
            try
            {
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("!> tnt: " + e);
            }
        }

        /// <summary>
        /// Called when the engine drops a manager. The content is looked up first in the uploading
        /// table, then in the downloading table, and only the matching slot counter is released. A
        /// removed download also leaves the ordered queue and wakes the guard so the freed slot can
        /// be reused.
        /// </summary>
        private void fse_FileShareRemoved(object sender, EventArgs e)
        {
            FileShareManager man = sender as FileShareManager;
            if (man == null)
                return;
            try
            {
                DownloadingItem ditem=null;

                Guid cid = man.SETorrent.ContentId;
                using (WriterLock mlock = new WriterLock(m_shareLock))
                {
                    if (m_uploading.Remove(cid))
                        Interlocked.Decrement(ref m_active_upload);
                    else if (m_downloading.TryGetValue(cid, out ditem))
                    {
                        System.Diagnostics.Debug.WriteLine("(!)> Download of '" + cid + "' removed");
                        m_downloading.Remove(cid);
                        Interlocked.Decrement(ref m_active_download);

                        lock (m_ordered_transfer) { m_ordered_transfer.Remove(cid); Monitor.Pulse(m_ordered_transfer); }
                    }
                }

                // Runs after the writer lock is released. RestartDownload runs on the thread pool,
                // sleeps one second, then calls DownloadFile with the stored callback and
                // properties.
                if (ditem != null && ditem.Restart)
                {
                    System.Console.Out.WriteLine("(!)> Restart: "+ditem.Callback.ContentId);
                    ThreadPool.QueueUserWorkItem(this.RestartDownload, ditem);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("!> FSR: " + exc);
            }
        }


        /// <summary>
        /// Completion handler for two kinds of sender: a FileShareManager from the engine, or a
        /// content Guid from SimpleFileTransfertReceived. A finished download moves to the
        /// uploading table if an upload slot is free; otherwise its manager is stopped. A finished
        /// preparation leaves the preparing table and the queue. The callback is then notified
        /// outside the writer lock.
        /// </summary>
        private void m_fse_DownloadComplete(object sender, EventArgs e)
        {
            FileShareManager man = sender as FileShareManager;

            Guid cid = Guid.Empty;
            // The Guid form is taken only when the sender is not a manager.
            if (man == null && sender is Guid)
                cid = (Guid)sender;

            PreparingItem pitem;
            DownloadingItem ditem=null;
            IFileTransferCallback cb=null;

            using (WriterLock mlock = new WriterLock(m_shareLock)){
                // The manager branch needs the content in the downloading table; a completion for
                // any other manager leaves cb null, and nothing is notified.
                if (man != null && m_downloading.TryGetValue(man.SETorrent.ContentId, out ditem))
                {
                    cid = man.SETorrent.ContentId;

                    System.Console.Out.WriteLine("(!)> Completion of DL '" + cid + "'");

                    m_downloading.Remove(cid);
                    Interlocked.Decrement(ref m_active_download);

                    lock (m_ordered_transfer) { m_ordered_transfer.Remove(cid); Monitor.Pulse(m_ordered_transfer); }


                    cb = ditem.Callback;

                    try
                    {
                        // Example: with 5 uploads counted, the increment gives 6 above
                        // MAX_UPLOAD_SLOT, the claim is undone and the finished manager is stopped
                        // instead of seeded.
                        if (Interlocked.Increment(ref m_active_upload) <= MAX_UPLOAD_SLOT)
                        {
                            m_uploading.Add(cid, man);
                        }
                        else
                        {
                            Interlocked.Decrement(ref m_active_upload);
                            
                            ASyncFileShareStop(man);
                        }
                    }
                    catch (Exception e2)
                    { System.Diagnostics.Trace.WriteLine("!> UCFTM: " + e2); }
                }
                else if (
                    cid!=Guid.Empty &&
                    m_preparing.TryGetValue(cid, out pitem))
                {
                    // Preparing branch: no slot counter is involved because preparing items never
                    // claim one.
                    cb = pitem.Callback;

                    System.Console.Out.WriteLine("(!)> Completion of PREP '" + cid + "'");

                    m_preparing.Remove(cid);

                    // The queue entry is removed without a pulse.
                    lock (m_ordered_transfer) { m_ordered_transfer.Remove(cid); }
                }
            }

            // FileTransferCompleted may throw InvalidHashCheckException when the content fails
            // verification; that path discards the content and downloads again.
            try
            {
                if (cb != null)
                    cb.FileTransferCompleted(cid);
            }
            catch (InvalidHashCheckException e2)
            {
                // Cleanup runs only when a manager is known: the content leaves the uploading
                // table and frees its slot, its files are removed from the engine store, and a
                // restart is queued.
                if (man != null)
                {
                    Guid gid = man.SETorrent.GroupId;
                    Guid did = man.SETorrent.DocumentId;
                    using (WriterLock mlock = new WriterLock(m_shareLock))
                    {
                        if (m_uploading.Remove(cid))
                        {
                            Interlocked.Decrement(ref m_active_upload);
                            ASyncFileShareStop(man);
                        }
                        Trace.WriteLine(String.Format("Invalid receive content: {0}", cid));
                        // Deletes the stored content identified by group, document and content ids
                        // so the next download starts over.
                        m_fse.RemoveFileShareContent(gid, did, cid);
                    }

                    if (ditem != null)
                    {
                        // ditem is set only in the manager branch, so only torrent downloads are
                        // restarted here.
                        ThreadPool.QueueUserWorkItem(this.RestartDownload, ditem);
                    }
                }
            }
        }
        #endregion
        
#region Recu un Announcement

//------------------------------------
// Group announce
        /// <summary>
        /// Envoi un announce pour rendre visible un contenu à un groupe.
        /// </summary>
        /// <param name="gid"></param>
        /// <param name="cid"></param>
        /// <param name="req"></param>
        public void Announce(
            Guid gid,
            Guid cid,
            byte[] req
            )
        {
            // Without a payload nothing is sent. Outside a group (empty gid) the content must
            // already be known to PeerMonitor; otherwise the announce is dropped.
            if (req == null)
                return;

            // Si on n'est pas dans un groupe, le contenu doit être connu
            if (gid == Guid.Empty && !PeerMonitor.IsKnown(cid))
            {
                return;
            }

            Console.Out.WriteLine(" > Send Announce for {0} to group {1}", cid, gid);

            // Guid.Empty as the second argument sends to the group as a whole; receivers handle
            // the message as P2PStep.AnnounceReceived.
            m_cm.SendToGroup(
                gid,
                Guid.Empty,
                new P2PMessage(cid, req, (byte)0, P2PStep.AnnounceReceived),
                false);
        }

        /// <summary>
        /// Envoi un announce pour rendre visible un contenu à un pair.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="cid"></param>
        /// <param name="req"></param>
        public void AnnounceToPeer(
            Guid pid,
            Guid cid,
            byte[] req
            )
        {
            // Needs both a payload and a target peer.
            if (req == null || pid == Guid.Empty)
                return;


            Console.Out.WriteLine(" > Send Announce for {0} to peer {1}", cid, pid);

            m_cm.SendMessage(
                Guid.Empty,
                pid,
                new P2PMessage(cid, req, (byte)0, P2PStep.AnnounceReceived),
                false);
        }
        /// <summary>
        /// Envoi une requete d'announce à priori du group membre.
        /// </summary>
        /// <param name="gid"></param>
        /// <param name="cid"></param>
        /// <param name="req"></param>
        public void Scrape(
                Guid gid,
                Guid cid,
                String req
            )
        {
            // A scrape needs a non-empty request string and a group; the message goes to the whole
            // group with the ScrapeReceived step.
            if (String.IsNullOrEmpty(req) || gid == Guid.Empty)
                return;

            m_cm.SendToGroup(
                gid,
                Guid.Empty,
                new P2PMessage(cid, req, (byte)0, P2PStep.ScrapeReceived),
                false);
        }

        /// <summary>
        /// Arrête un file share et toute ses connexions.
        /// </summary>
        /// <param name="tm"></param>
        private void ASyncFileShareStop(ITorrentManager tm)
        {
            // Two phases: PrepareAsyncStop runs at once on the calling thread, and its failure is
            // only traced and does not prevent the stop; the actual stop and removal then run on
            // the thread pool.
            if (tm == null)
                return;

            // Demande au serveur de ne renvoyer que des pairs pouvant envoyer.
            // Évite de renvoyer des pairs dont les connexions doivent être fermées.
            try
            {
                m_fse.PrepareAsyncStop(tm);
            }
            catch (Exception e) {
                Trace.WriteLine(String.Format("ErrPrpSM: {0}", e));
            }

            ThreadPool.QueueUserWorkItem(this.FileShareStop, tm);
        }

        /// <summary>
        /// Stops the manager, then removes it from the engine, in that order; anything that is not
        /// a FileShareManager is ignored. StopFileShare calls it directly, so it runs synchronously
        /// there.
        /// </summary>
        private void FileShareStop(Object fsm)
        {
            FileShareManager man = fsm as FileShareManager;
            if (man == null)
                return;

            Console.Out.WriteLine(" > Before stop of {0} ({1} actives)", man.SETorrent.ContentId, m_fse.Torrents.Count);
            m_fse.Stop(man);
            m_fse.Remove(man);
            Console.Out.WriteLine(" > After stop of {0} ({1} actives)", man.SETorrent.ContentId, m_fse.Torrents.Count);
        }


//-------------------------
// Receiving Announce
        /// <summary>
        /// Recu un message d'announcement
        /// </summary>
        /// <param name="pc"></param>
        /// <param name="pm"></param>
        public void AnnounceReceived(PeerConnection pc, P2PMessage pm)
        {
            // Handles a peer announce for content pm.Id. The bencoded payload gives the peer's
            // port, an info hash, an optional event, and the size, piece size and bytes left. The
            // matching manager comes from the downloading table (after an info-hash check) or from
            // the uploading table; failing both, a new upload manager may be loaded within the
            // upload cap. After size checks, the announcing peer and the connected group members
            // are added to that manager.
            try
            {
                if (pm == null || pm.Id == Guid.Empty || pc == null || pm.Bytes == null)
                    return;

                Guid pid = pc.PeerId;
                Console.Out.WriteLine("{0} > Announce {1} with {2}",
                    pc.PeerId, pm.Id, pm.Data);

                FileShareManager tm = null;
                #region decode state content value and others content values
                BEncodedDictionary d;
                byte[] btih = null;

                IBEncodedValue btvalue;
                try
                {
                    // A payload that is not a bencoded dictionary throws here and ends processing
                    // through the catch below.
                    d = (BEncodedDictionary)BEncode.Decode(pm.Bytes);

                    if (d.TryGetValue(BEncodedString.FromUTF8("port"), out btvalue) &&
                        btvalue is BEncodedNumber)
                        PeerMonitor.PeerWasSeen(
                            pid,
                            pc.IP,
                            (int)((BEncodedNumber)btvalue).Number,
                            NetworkType.P2PNet);

                    // The info hash travels as Base64 text in a bencoded string; without it the
                    // announce is dropped.
                    if (d.TryGetValue(BEncodedString.FromUTF8("info_hash"), out btvalue) &&
                        btvalue is BEncodedString)
                        btih = Convert.FromBase64String(((BEncodedString)btvalue).Text);
                    else
                    {
                        Trace.WriteLine("Invalid Info hash in announce ");
                        return;
                    }

                    DownloadingItem ditem;
                    if (m_downloading.TryGetValue(pm.Id, out ditem))
                    {
                        if (ByteArrayHelper.AreEquals(ditem.TorrentManager.Torrent.InfoHash, btih))
                            tm = ditem.TorrentManager;
                        else
                        {
                            // On a hash mismatch, an SETorrent whose properties carry no brid, or
                            // an empty-Guid brid, gets new properties: those parsed from the
                            // announce, or the local transfer info when the announce yields an
                            // empty set. The hash is then compared again, and a remaining mismatch
                            // drops the announce. A content with a specific brid keeps its
                            // properties.
                            if (ditem.TorrentManager.Torrent is SETorrent)
                            {
                                SETorrent stor = ditem.TorrentManager.Torrent as SETorrent;

                                if(!(stor.Properties != null && stor.Properties.ContainsKey("brid")
                                    && stor.Properties["brid"].ToString() != Guid.Empty.ToString()))
                                {
                                    Dictionary<String, Object> props=FileShareTrackerManager.GetPropertiesFromAnnonce(d);
                                    
                                    // Change BITTORRENT DHT Id
                                    if (props != null && props.Count > 0)
                                    {
                                        System.Diagnostics.Trace.WriteLine("(!)> Change Info hash for " + pm.Id);
                                        stor.Properties = props;
                                    }
                                    else if (props != null && props.Count == 0)
                                    {
                                        stor.Properties = m_itip.GetTransferInfo(stor.GroupId, stor.ContentId, false);
                                    }
                                }
                                if (ByteArrayHelper.AreEquals(ditem.TorrentManager.Torrent.InfoHash, btih))
                                    tm = ditem.TorrentManager;
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("!> Invalid Info hash for " + pm.Id);
                                    return;
                                }
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("!> Invalid Info hash for " + pm.Id + " | not SE");
                                return;
                            }
                        }
                    }
                    else
                        m_uploading.TryGetValue(pm.Id, out tm);
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("{0}", e);
                    return;
                }
#endregion

                // stopped?
                if (d.TryGetValue(BEncodedString.FromUTF8("event"), out btvalue) &&
                    btvalue is BEncodedString &&
                    ((BEncodedString)btvalue).Text == TorrentEvent.Stopped.ToString().ToLower())
                {
                    // change file share sender (only if download first)
                    if (tm != null)
                    {
                        // A peer stopped sharing a content we hold a manager for. That peer is
                        // offered another waiting download: FindWaitingTransfer (any group) picks
                        // a paused download with no available peers, and we announce it to the
                        // peer with no event. Example: 7 downloads and 4 slots give nb = 3. The
                        // method returns whether or not a candidate was found.
                        tm = FindWaitingTransfer(Guid.Empty, m_downloading.Count - MAX_DOWNLOAD_SLOT);

                        Console.Out.WriteLine(" > File Share stopped > start a new one: {0}", (tm == null) ? " - " : tm.SETorrent.ContentId.ToString());

                        if (tm != null && 
                            tm.TrackerManager is FileShareTrackerManager)
                            (tm.TrackerManager as FileShareTrackerManager)
                                .AnnounceToPeer(TorrentEvent.None, pc.PeerId);
                    }

                    return;
                }

                #region get announced content size and piece size - then request left to check content
                // get announced content size
                long fileSize = -1, pieceSize = -1;
                // Size and piece size stay -1 when missing; later checks need both positive before
                // loading or resizing a manager.
                if (d.TryGetValue(BEncodedString.FromUTF8("size"), out btvalue) &&
                    btvalue is BEncodedNumber)
                    fileSize = ((BEncodedNumber)btvalue).Number;
                if (d.TryGetValue(BEncodedString.FromUTF8("piecesize"), out btvalue) &&
                    btvalue is BEncodedNumber)
                    pieceSize = ((BEncodedNumber)btvalue).Number;

                // A missing "left" counts as a non-zero remainder (2000000), so the announcer is
                // not taken for a seeder.
                long left = 2000000;
                if (d.TryGetValue(BEncodedString.FromUTF8("left"), out btvalue) &&
                    btvalue is BEncodedNumber)
                    left = ((BEncodedNumber)btvalue).Number;

                #endregion

                Guid gid, did;
                m_iss.GetGroupOfContent(pm.Id, out gid, out did);
                // left == 0 means the announcer holds the full content; if we already have it
                // locally as well, there is nothing to exchange.
                if(left==0 && m_iss.IsContentReceived(gid, did, pm.Id, fileSize))
                    return;

                if (tm == null)
                {
                    System.Console.Out.WriteLine(" > File Share {0} not found (active={1})", pm.Id, m_active_upload);

                    // Claims an upload slot before loading. The finally block gives it back
                    // whenever no manager resulted; if a manager loaded but the engine refused to
                    // start it, the slot is given back immediately, and the finally block does not
                    // release it a second time because tm is non-null.
                    if (Interlocked.Increment(ref m_active_upload) <= MAX_UPLOAD_SLOT)
                    {
                        try
                        {
                            #region load file share
                            // Loading needs a positive size and piece size and a known group. With
                            // no callback, LoadFileShare checks the announced properties against
                            // local transfer info and keeps only complete contents.
                            if (fileSize > 0 && pieceSize > 0 && gid != Guid.Empty)
                            {
                                Dictionary<String, Object> props = FileShareTrackerManager.GetPropertiesFromAnnonce(d);

                                using (ReaderLock lck = new ReaderLock(m_shareLock))
                                {
                                    tm = LoadFileShare(
                                    gid, did,
                                    pm.Id,
                                    fileSize,
                                    (int)pieceSize,
                                    null,
                                    props, pc
                                );
                                }
                                if (tm != null && !m_fse.Start(tm))
                                    Interlocked.Decrement(ref m_active_upload);
                            }
                            #endregion

                            System.Console.Out.WriteLine(
                                "\t > group of content: {0} / manager: {1} / ok ? {2} / count: {3}\n",
                                gid,
                                tm != null ? "ok" : "nok",
                                fileSize > 0 && pieceSize > 0 && gid != Guid.Empty,
                                m_fse.Torrents.Count
                                );
                        }
                        finally
                        {
                            if (tm == null)
                            {
                                Interlocked.Decrement(ref m_active_upload);
                            }
                        }
                    }
                    else
                        Interlocked.Decrement(ref m_active_upload);
                }

                // check existing file share
                if (tm != null)
                {
                    Console.Out.WriteLine(
                        " \t > Second check for torrent {0} | torrent={1} | new={2} | piece={3}",
                        pm.Id, tm.Torrent.Size, fileSize, pieceSize);
                    // A manager with no size yet, for example one created before any announce,
                    // takes its size and piece length from this announce, reloads and starts.
                    // Otherwise both values must match exactly. Example: local size 1048576
                    // against an announced 1048000 is traced and the peer is not added.
                    if (tm.Torrent.Size <= 0 && fileSize > 0 && pieceSize > 0)
                    {
                        Console.Out.WriteLine(" \t > load from torrent {0} doc size= {1}", pm.Id, fileSize);
                        // if not already loaded from fragment , load total size
                        tm.SETorrent.LoadState(fileSize, (int)pieceSize);

                        tm.LoadFromTorrent();

                        m_fse.Start(tm);
                    }
                    else
                        if (tm.Torrent.Size != fileSize)
                        {
                            Trace.WriteLine(String.Format(
                                " > File Share {0} incompatible for size: {1} / {2} \n",
                                pm.Id, tm.Torrent.Size, fileSize));
                            return;
                        }
                        else if (tm.Torrent.PieceLength != pieceSize)
                        {
                            Trace.WriteLine(String.Format(
                                " > File Share {0} incompatible for piecesize: {1} / {2} \n",
                                pm.Id, tm.Torrent.PieceLength, pieceSize));
                            return;
                        }
                        else if (tm.State != TorrentState.Hashing && tm.State != TorrentState.Stopped)
                        {
                            // Si on arrive la le remoteipcc n'a pas ete ajoute
                            // cela indique que le transfert est inconnu mais l'annonce est dans le bon ordre
                            Console.Out.WriteLine(" \t > ?????? file share {0} ({1})", pm.Id, tm.State);
                        }

                    #region set peers
                    // existing = true reuses the peer if the manager already knows it, after
                    // clearing its connection attempts, so a re-announcing peer is retried.
                    PeerConnectionID pcid = GetConnection(pid, tm, true);
                    if (pcid != null)
                    {
                        // nbleech = 0 if this is the left/last result
                        if (left == 0)
                            pcid.Peer.IsSeeder = true;

                        // AddPeers returns how many peers were accepted; zero means the peer was
                        // not added.
                        if (tm.AddPeers(pcid) > 0)
                        {
                            Console.Out.WriteLine(" > Peer {0} Added to {1} ({2})\n",
                                pid, tm.Torrent.Name, tm.State);
                        }
                        else
                        {
                            // Si on veut être notifié des déconnexions le jour où on supporte
                            // du p2p non relayé.
                        }
                    }

                    // Ajoute les group members
                    List<Guid> gmembers = PeerMonitor.GetGroupMembers(gid);
                    // Skips the announcer, members not currently connected, and ourselves. For the
                    // rest, existing = false makes GetConnection return null for peers the manager
                    // already has, so only new connections reach AddPeers.
                    foreach (Guid gpid in gmembers)
                    {
                        if (
                            gpid == pid ||
                            !PeerMonitor.IsConnected(gpid) ||
                            gpid == Data.PeerId // Pas besoin de passer par un relais si on est directement connecté
                            )
                            continue;

                        pcid = GetConnection(gpid, tm, false);
                        // Si le pair ne peut pas être ajouté, fermer sa connexion par prudence
                        // on la garde dans la liste des pairs actifs sinon
                        if (pcid != null && tm.AddPeers(pcid) == 0)
                            m_cm.CleanupConnection(pcid, "peer_already_registered");
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Any failure in processing is traced and swallowed, so one bad announce does not
                // reach the connection layer.
                Trace.WriteLine("!> Arcv: " + e);
            }
        }
#endregion

        /// <summary>
        /// Recu une partie d'un fichier encodé en base64
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="datas"></param>
        public void SimpleFileTransfertReceived(Guid cid, byte[] datas)
        {
            // Receives a whole small content in one message for an item in the preparing table;
            // ids not in that table are ignored. The MD5 signature must match the callback's
            // expected one. A length that differs from the expected size is accepted once the
            // signature matches, and the callback is re-pointed at the actual length. The bytes
            // are then saved and the completion handler runs with the content Guid as sender.
            if(datas==null){
                Debug.WriteLine("!> SFT No Data");
                return;
            }
            
            PreparingItem pi;
            using (ReaderLock mlock = new ReaderLock(m_shareLock))
            {
                if (m_preparing.TryGetValue(cid, out pi))
                {
                    pi.IsReceiving = true;
                    try
                    {
                        // The signature is checked before the length, so a size mismatch is
                        // tolerated only for data whose signature is right.
                        String sign = MD5Signature.Process(datas);
                        if (sign != pi.Callback.ExpectedSign)
                        {
                            Debug.WriteLine("!> Invalid received data: "+datas.Length+"/"+
                                pi.Callback.ExpectedSize+" | "+
                                sign+"/"+pi.Callback.ExpectedSign);
                            // Clearing the flag lets the guard thread ask a peer again.
                            pi.IsReceiving = false;
                            return;
                        }

                        if (datas.Length != pi.Callback.ExpectedSize)
                        {
                            Debug.WriteLine("!> Strange received data: " + datas.Length + "/" +
                                pi.Callback.ExpectedSize + " | "+sign+"/"+pi.Callback.ExpectedSign);

                            pi.Callback.ForceSpecificReference(
                                pi.Callback.ReferenceId,
                                datas.Length,
                                pi.Callback.ExpectedSign);
                        }

                        // Example path: SavePath combined with "<content guid>.ct".
                        String fname = Path.Combine(m_fse.Settings.SavePath, pi.Callback.ContentId+".ct");
                        File.WriteAllBytes(fname, datas);
                        
                        this.m_fse_DownloadComplete(cid, EventArgs.Empty);
                    }
                    catch
                    {
                        // Any I/O or callback failure clears the flag so the guard retries the
                        // request.
                        pi.IsReceiving = false;
                    }
                }
            }
        }

        /// <summary>
        /// A peer reported it cannot send this content. Resetting the request time makes the guard
        /// ask again on its next pass, unless a payload is already being processed.
        /// </summary>
        public void CannotSend(Guid cid)
        {
            PreparingItem pi;
            if(m_preparing.TryGetValue(cid, out pi))
            {
                /*
                 * Only if ready to request.
                 */
                if(pi.IsReceiving)
                    return;
                
                pi.ResetLastRequestTime();
            }    
        }

        
        /// <summary>
        /// Recu des informations sur une nouvelle version de l'idmenu.
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="gid"></param>
        /// <param name="props"></param>
        public void NewVersionInfoReceived(Guid cid, Guid gid, BEncodedDictionary props)
        {
            // Applies new reference information for a content: brid (a Guid string), rsize (a
            // bencoded number) and rsign. A missing key, a non-number rsize or an unparsable brid
            // throws, which the catch below logs together with every received property. A negative
            // size or empty signature is rejected. An empty brid is accepted only when local
            // transfer info also holds an empty-Guid brid.
            if (cid==Guid.Empty || gid==Guid.Empty || props==null)
                return;

            Guid newBid;
            long newSize;
            String newSign;
            
            try
            {
                newBid = new Guid(props[BEncodedString.FromUTF8("brid")].ToString());
                newSize = ((BEncodedNumber)props[BEncodedString.FromUTF8("rsize")]).Number;
                newSign = props[BEncodedString.FromUTF8("rsign")].ToString();
                if (newSize < 0 || String.IsNullOrEmpty(newSign))
                {
                    Trace.WriteLine("!> Received info invalid! "+newBid+"/"+newSize+"/"+newSign);
                    return;
                }

                if (newBid == Guid.Empty)
                {
                    Dictionary<String, Object> curProps = m_itip.GetTransferInfo(gid, cid, false);
                    if (curProps == null || !curProps.ContainsKey("brid") || curProps["brid"].ToString() != Guid.Empty.ToString())
                    {
                        Trace.WriteLine("!> Received info invalid! " + newBid + "/" + ((curProps == null) ? "null" : curProps["brid"].ToString()) + "/" + newSize + "/" + newSign);
                        return;
                    }
                }

                // Taken without using; the finally block disposes it on every return path,
                // including the early returns.
                ReaderLock mlock = new ReaderLock(m_shareLock);
                try
                {
                    // En preparation
                    PreparingItem prepItem;
                    // Preparing content: the callback gets the new reference, the properties get
                    // the three values, and the request time is reset so the guard asks again at
                    // once; an item already receiving a payload is left untouched.
                    if (m_preparing.TryGetValue(cid, out prepItem))
                    {
                        if (prepItem.IsReceiving)
                            return;

                        Console.Out.WriteLine("(!)> SFT Download Info");
                        
                        prepItem.Callback.ForceSpecificReference(newBid, (int)newSize, newSign);
                        
                        if (prepItem.Properties == null)
                            prepItem.Properties = new Dictionary<string, object>();
                        
                        prepItem.Properties["brid"] = newBid;
                        prepItem.Properties["rsize"] = newSize;
                        prepItem.Properties["rsign"] = newSign;

                        prepItem.ResetLastRequestTime();

                        // The guard is pulsed only when it is not running, meaning it is waiting
                        // or sleeping.
                        if (m_ft_guard.ThreadState != System.Threading.ThreadState.Running)
                            lock (m_ordered_transfer){
                                Monitor.Pulse(m_ordered_transfer);
                            }
                        return;
                    }
                    // Deja en cours de download (donc de preparation)
                    DownloadingItem dlItem;
                    if (m_downloading.TryGetValue(cid, out dlItem))
                    {
                        Console.Out.WriteLine("(!)> P2P Download Info");

                        /// force restart only if no progression and no one to share... :(
                        if (dlItem.Percentage > 0 || dlItem.TorrentManager.Peers.Available > 0)
                            return;

                        // Only a different reference id causes a restart. The Restart flag set
                        // here is what fse_FileShareRemoved checks before queuing RestartDownload
                        // with the updated properties.
                        if (dlItem.Callback.ReferenceId != newBid)
                        {
                            Console.Out.WriteLine("(!)> Restart P2P Download ...");
                            dlItem.Callback.ForceSpecificReference(newBid, (int)newSize, newSign);
                            dlItem.Properties["brid"] = newBid;
                            dlItem.Properties["rsize"] = newSize;
                            dlItem.Properties["rsign"] = newSign;

                            dlItem.Restart = true;

                            // keepState false disables fast resume on the manager before it is
                            // stopped.
                            this.StopFileShare(cid, false);
                        }

                        if (m_ft_guard.ThreadState != System.Threading.ThreadState.Running)
                            lock (m_ordered_transfer)
                            {
                                Monitor.Pulse(m_ordered_transfer);
                            }
                        return;
                    }
                }
                finally
                {
                    mlock.Dispose();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> nvir: " + e);

                StringBuilder strb = new StringBuilder("Received Props: "+cid+" in group "+gid);

                foreach (BEncodedString k in props.Keys)
                {
                    strb.AppendLine("\n\t "
                        + k + " = (" + props[k].GetType().Name + ") "
                        + props[k]);
                }

                Console.Out.WriteLine(strb.ToString());
            }
        }

        /// <summary>
        /// Informations sur les transferts en cours
        /// </summary>
        /// <returns></returns>
        public TransfertState GetTransfertInfo()
        {
            // Snapshot for display. The slot counters are copied first, then each table is walked;
            // any exception ends the walk and the partly filled state is returned.
            TransfertState ts = new TransfertState(m_active_download, m_active_upload);
            try
            {
                foreach (KeyValuePair<Guid, DownloadingItem> kv2 in m_downloading)
                {
                    TransfertInfo ti = new TransfertInfo(
                        false,
                        true,
                        kv2.Value.TorrentManager.PieceManager != null ? kv2.Value.TorrentManager.PieceManager.MyBitField.PercentComplete : 0,
                        kv2.Key,
                        kv2.Value.TorrentManager.Monitor.DownloadSpeed,
                        kv2.Value.TorrentManager.Monitor.UploadSpeed,
                        kv2.Value.TorrentManager.State.ToString()
                        );
                    
                    // The callback's expected size takes precedence over the torrent size for
                    // downloads.
                    if(kv2.Value.Callback!=null)
                        ti.Size=kv2.Value.Callback.ExpectedSize;
                    else if(kv2.Value.TorrentManager.Torrent!=null)
                        ti.Size=kv2.Value.TorrentManager.Torrent.Size;

                    foreach (PeerConnectionID pcid1 in kv2.Value.TorrentManager.Peers.AvailablePeers)
                        ti.AvailablePeers.Add(pcid1.PeerId);
                    foreach (PeerConnectionID pcid2 in kv2.Value.TorrentManager.Peers.ConnectedPeers)
                        ti.ConnectedPeers.Add(pcid2.PeerId);

                    ts.Downloads.Add(ti);
                }
                foreach (KeyValuePair<Guid, FileShareManager> kv1 in m_uploading)
                {
                    TransfertInfo ti = new TransfertInfo(
                        true,
                        false,
                        kv1.Value.PieceManager != null ? kv1.Value.PieceManager.MyBitField.PercentComplete : 0,
                        kv1.Key,
                        kv1.Value.Monitor.DownloadSpeed,
                        kv1.Value.Monitor.UploadSpeed,
                        String.Empty
                        );
                    if (kv1.Value.Torrent != null)
                        ti.Size = kv1.Value.Torrent.Size;

                    foreach (PeerConnectionID pcid1 in kv1.Value.Peers.AvailablePeers)
                        ti.AvailablePeers.Add(pcid1.PeerId);
                    foreach (PeerConnectionID pcid2 in kv1.Value.Peers.ConnectedPeers)
                        ti.ConnectedPeers.Add(pcid2.PeerId);

                    ts.Uploads.Add(ti);
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Exception: {0}", e);
            }

            return ts;
        }

        /// <summary>
        /// Est-on en train de dl le contenu ?
        /// </summary>
        /// <param name="cid"></param>
        /// <returns></returns>
        public bool IsDownloading(Guid cid)
        {
            // Only the torrent path counts: a content still in the preparing table reports false.
            using (ReaderLock mlock = new ReaderLock(m_shareLock))
                return m_downloading.ContainsKey(cid);
        }

        /// <summary>
        /// Télécharge un contenu
        /// </summary>
        /// <param name="cb"></param>
        /// <param name="props"></param>
        /// <param name="fpid"></param>
        public void DownloadFile(IFileTransferCallback cb, Dictionary<String, Object> props, Guid fpid)
        {
            // Entry point for a new download. If the content is already stored, the callback
            // completes at once; on a hash failure the stored copy is deleted and the download
            // proceeds. Small contents, or contents without properties, go to the preparing table
            // and the queue. Larger ones get a manager through LoadFileShare or reuse the existing
            // entry, then claim a download slot and start.
            if (cb == null)
                return;

            if (m_iss.IsContentReceived(cb.GroupId, cb.DocumentId, cb.ContentId, cb.ExpectedSize))
            {
                try
                {
                    cb.FileTransferCompleted(cb.ContentId);
                    return;
                }
                catch (InvalidHashCheckException)
                {
                    Trace.WriteLine(String.Format("!> Invalid receive content: {0}", cb.ContentId));
                    m_fse.RemoveFileShareContent(cb.GroupId, cb.DocumentId, cb.ContentId);
                    // Nouvelle tentative
                }
            }

            ITorrentManager manager = null;

            using (ReaderLock mlock = new ReaderLock(m_shareLock))
            {
                // Example: ExpectedSize 16384 takes the preparing path, while 16385 with
                // properties gets a torrent manager.
                if (props == null || cb.ExpectedSize <= MAX_PIECE_LENGTH)
                {
                    PreparingItem item;
                    // A content already preparing is not queued twice; the call just returns.
                    if (!m_preparing.TryGetValue(cb.ContentId, out item))
                    {
                        using (WriterLock mlock2 = new WriterLock(m_shareLock))
                            m_preparing.Add(cb.ContentId, new PreparingItem(cb, props));

                        lock (m_ordered_transfer)
                        {
                            m_ordered_transfer.Add(cb.ContentId);
                            Monitor.Pulse(m_ordered_transfer);
                        }
                    }

                    return;
                }

                DownloadingItem item2;
                if (!m_downloading.TryGetValue(cb.ContentId, out item2))
                {
                    manager = LoadFileShare(
                        cb.GroupId, cb.DocumentId,
                        cb.ContentId,
                        cb.ExpectedSize,
                        cb.PieceSize,
                        cb,
                        props, null
                        );

                    // LoadFileShare returns null when the engine could not load a manager; nothing
                    // is queued then.
                    if (manager == null)
                        return;
                }
                else
                {
                    // For a content already downloading, the stored callback replaces the caller's
                    // one, so the original requester keeps receiving notifications.
                    cb = item2.Callback;
                    manager = item2.TorrentManager;
                }

                if (cb.ExpectedSize < 0)
                    return;
            }

            if (manager != null)
            {
                // Example: 4 downloads counted, the increment gives 5 above MAX_DOWNLOAD_SLOT and
                // is undone. The content stays queued, and the guard thread starts it once a slot
                // frees.
                if (Interlocked.Increment(ref m_active_download) > MAX_DOWNLOAD_SLOT ||
                    !m_fse.Start(manager))
                    Interlocked.Decrement(ref m_active_download);
            }
        }

#region Manage m_ordered_transfer

        /// <summary>
        /// Returns a paused download with no available peers, in group gid or in any group when gid
        /// is empty. For nb above 1, count starts at Random.Next(nb - 1), in 0..nb-2, and each
        /// match decrements it; the match that brings it to zero or below is returned. Example: nb
        /// 4 and count 2 return the second match. With fewer matches the first match is returned,
        /// and null when none match.
        /// </summary>
        public FileShareManager FindWaitingTransfer(Guid gid, int nb)
        {
            FileShareManager sugg = null;
            
            int count=nb>1?new Random().Next(nb-1):0;
            
            ReaderLock mlock = new ReaderLock(m_shareLock);
            try
            {
                foreach (DownloadingItem download in m_downloading.Values)
                {
                    if (download.TorrentManager.State == TorrentState.Paused &&
                        (gid == Guid.Empty || download.TorrentManager.SETorrent.GroupId == gid) &&//has to be in the get group !!!
                        download.TorrentManager.Peers.Available == 0)
                    {
                        if ((count -= 1) <= 0)
                            return download.TorrentManager;

                        if (sugg == null)
                            sugg = download.TorrentManager;
                    }
                }
            }
            finally
            {
                mlock.Dispose();
            }

            return sugg;
        }

#endregion
        
        /// <summary>
        /// Charge un fichier (certainement à partir d'un torrent)
        /// </summary>
        /// <param name="gid"></param>
        /// <param name="cid"></param>
        /// <param name="fSize"></param>
        /// <param name="ftc"></param>
        /// <param name="pc"></param>
        /// <returns></returns>
        public FileShareManager LoadFileShare(Guid gid, Guid did, Guid cid, long fSize, int pSize, IFileTransferCallback ftc, Dictionary<String, Object> props, PeerConnection pc)
        {
            // An empty content id throws. The tables are checked once without the lock and again
            // under the writer lock, so concurrent callers for one content get the same manager
            // instead of loading two.
            if (cid == Guid.Empty)
                throw new ArgumentNullException();

            FileShareManager uploadMG;
            if (m_uploading.TryGetValue(cid, out uploadMG))
                return uploadMG;

            DownloadingItem item;
            if (m_downloading.TryGetValue(cid, out item))
                return item.TorrentManager;

            WriterLock mlock = new WriterLock(m_shareLock);

            try
            {
                if (m_uploading.TryGetValue(cid, out uploadMG))
                    return uploadMG;

                if (m_downloading.TryGetValue(cid, out item))
                    return item.TorrentManager;

                // Without a callback the call comes from an announce. The info hash built from the
                // announced properties must equal the one built from local transfer info; missing
                // local info counts as a mismatch, and the announcer then receives our info.
                if (ftc == null)
                {
                    // Invalid associated data with this peer
                    Dictionary<String, Object> info = m_itip.GetTransferInfo(gid, cid, false);
                    if (info == null || !ByteArrayHelper.AreEquals(
                            SETorrent.GetInfoHash(gid, cid, props),
                            SETorrent.GetInfoHash(gid, cid, info)))
                    {
                        Console.Out.WriteLine("(!)>Content " + cid + " of "+did+" is not the same as mine");

                        // on informe le pair sur mes infos
                        if (pc != null && info != null)
                        {
                            StringBuilder strb = new StringBuilder("(!)> Send my infos " + cid);

                            foreach (KeyValuePair<String, Object> kv in info)
                            {
                                strb.AppendLine("\n\t "
                                    + kv.Key + " = "
                                    + kv.Value);
                            }
                            Console.Out.WriteLine(strb.ToString());

                            // Our properties go back with flag 0, whereas the guard thread's
                            // content requests use flag 1.
                            m_cm.SendMessage(pc,
                                    new FileMessage(
                                        cid, gid,
                                        0,
                                        info
                                    ),
                                    null);
                        }
                        return null;
                    }
                }

                //= Load File Share
                uploadMG = m_fse.LoadFileShare(gid, did, cid, pSize, fSize, TorrentSettings.DefaultSettings(), props);

                if (uploadMG != null)
                {
                    // Every loaded manager reports idle seeding through man_NoMoreLeecher, whether
                    // it downloads or uploads.
                    uploadMG.NoMoreLeecher += man_NoMoreLeecher;

                    // Download
                    if (ftc != null)
                    {
                        if (!m_downloading.ContainsKey(cid))
                        {
                            // Only downloads get progress handlers and a queue entry; the pulse
                            // lets the guard thread consider starting them.
                            m_downloading.Add(cid, new DownloadingItem(ftc, props, uploadMG));

                            uploadMG.PieceHashed += man_PieceHashed;
                            uploadMG.Monitor.Progress += monitor_Progress;

                            lock (m_ordered_transfer)
                            {
                                m_ordered_transfer.Add(cid);
                                Monitor.Pulse(m_ordered_transfer);
                            }
                        }
                    }
                    // Upload
                    else if (uploadMG.IsComplete)
                    {
                        // An upload manager is kept only for complete content; an incomplete one
                        // is removed from the engine and null is returned.
                        m_uploading.Add(cid, uploadMG);
                    }
                    else
                    {
                        m_fse.Remove(uploadMG);
                        uploadMG = null;
                    }
                }
            }
            finally
            {
                mlock.Dispose();
            }

            return uploadMG;
        }
#region File Transfer Events
        /// <summary>
        /// Reports only pieces that passed hashing, and only when progress moved by at least one
        /// whole percent in either direction from the stored value. Example: stored 10 with
        /// Progress 10.7 reports nothing; Progress 11.2 stores and reports 11.
        /// </summary>
        private void man_PieceHashed(object sender, PieceHashedEventArgs e)
        {
            FileShareManager man = sender as FileShareManager;
            if (man == null || FileFragmentWritten == null || !e.HashPassed)
                return;

            try
            {
                DownloadingItem item;
                if (!m_downloading.TryGetValue(man.SETorrent.ContentId, out item))
                    return;

                if ((man.Progress - item.Percentage) >= 1
                    || (man.Progress - item.Percentage) <= -1)
                {
                    item.Percentage = (int)Math.Floor(man.Progress);
                    FileFragmentWritten(item.Callback.DocumentId, item.Callback.ContentId, item.Percentage);
                }
            }
            catch (Exception alpha)
            {
                Trace.WriteLine(String.Format("phshd: {0}", alpha));
            }
        }

        /// <summary>
        /// Adds the monitor's step count to the stored percentage, capped at 100, and reports on
        /// every event. man_PieceHashed later snaps the value back to the floor of real progress;
        /// complete managers are skipped.
        /// </summary>
        private void monitor_Progress(object sender, ProgressEventArgs e)
        {
            FileShareManager man = sender as FileShareManager;
            if (man == null || FileFragmentWritten == null)
                return;

            if (man.IsComplete)
                return;

            try
            {
                DownloadingItem item;
                if (!m_downloading.TryGetValue(man.SETorrent.ContentId, out item))
                    return;

                item.Percentage += e.StepCount;
                if (item.Percentage > 100)
                    item.Percentage = 100;

                FileFragmentWritten(item.Callback.DocumentId, item.Callback.ContentId, item.Percentage);
            }
            catch (Exception alpha)
            {
                Trace.WriteLine(String.Format("mon_prg: {0}", alpha));
            }
        }
#endregion

        /// <summary>
        /// While upload slots remain free (fewer than 5 counted), a manager keeps seeding until it
        /// has signalled no leechers at least 3 times; with every slot taken it is stopped at the
        /// first signal. Example: 2 uploads and a count of 1 keep seeding. When the content is in
        /// the uploading table, it leaves it and its slot is released; the manager is then stopped
        /// asynchronously.
        /// </summary>
        private void man_NoMoreLeecher(object sender, EventArgs e)
        {
            FileShareManager fsm = sender as FileShareManager;
            if (fsm == null)
                return;

            Guid cid = fsm.SETorrent.ContentId;

            Console.Out.WriteLine(" > No more leecher for {0}", cid);

            using (WriterLock mlock = new WriterLock(m_shareLock))
            {
                if (m_active_upload < MAX_UPLOAD_SLOT)
                {
                    if (fsm.NoMoreLeecherSent < 3)
                        return;
                }
                
                if (m_uploading.Remove(cid))
                    Interlocked.Decrement(ref m_active_upload);
            }

            ASyncFileShareStop(fsm);
        }
        /// <summary>
        /// Propose un contenu disponile à un pair
        /// </summary>
        /// <returns></returns>
        public Guid ProposeContentToPeer(Guid pid)
        {
            Guid r = Guid.Empty;
            ReaderLock mlock = new ReaderLock(m_shareLock);
            try
            {
                foreach (KeyValuePair<Guid, FileShareManager> kv in m_uploading)
                {
                    if (PeerMonitor.IsMemberOfGroup(pid, kv.Value.SETorrent.GroupId))
                        return kv.Key;
                }
            }
            finally
            {
                mlock.Dispose();
            }

            return r;
        }

        /// <summary>
        /// Thread-pool callback used after a removal or a failed hash check: it waits one second,
        /// zeroes the reported progress and calls DownloadFile again with the stored callback and
        /// properties.
        /// </summary>
        private void RestartDownload(Object odi)
        {
            if(odi==null)
                return;

            DownloadingItem ditem=odi as DownloadingItem;
            if(ditem==null)
                return;
            try
            {
                Thread.Sleep(1000);
                ditem.Percentage = 0;
                DownloadFile(ditem.Callback, ditem.Properties, Guid.Empty);
            }catch(Exception e){
                Trace.WriteLine("!>Rdwn: "+e);   
            }
        }
    
        /// <summary>
        /// Cree une connection PeerConnection.
        /// Utilisée pour joindr un pair apres avoir reçu un annonce.
        /// + gestion relaise
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="tm"></param>
        /// <param name="existing"></param>
        /// <returns></returns>
        public PeerConnectionID GetConnection(
            Guid pid,
            ITorrentManager tm,
            bool existing)
        {
            // Resolves where the peer can be reached. A peer with no known location but reachable
            // by relay gets a multiplexed connection through RalsaTix.Location. A peer with
            // neither gets null. A peer already known to the manager is returned only when
            // existing is true, and null otherwise, so callers never add it twice.
            if (pid == Guid.Empty)
                return null;

            String iploc = PeerMonitor.GetLocation(pid);
            bool useRelay = false;

            // Utilisation du service de relais
            if (iploc == null &&
                PeerMonitor.IsPeerRelayable(pid))
            {
                iploc = RalsaTix.Location;
                useRelay = true;
            }

            if (iploc == null)
            {
                Console.Out.WriteLine(
                    " > Peer {0} not connected for the moment \n", pid);
                return null;
            }

            PeerConnectionID pci = tm.Peers.GetPeer(pid);
            if (pci != null)
            {
                System.Console.Out.WriteLine(
                        " > Peer {0} already exists in Tt: {1}\n",
                        pid, tm.Torrent.Name);

                if (existing)
                {
                    pci.Peer.ClearConnectionAttempts();
                    return pci;
                }

                return null;
            }

            // Configurer une connection multiplexee
            if (useRelay)
                return m_cm.GetMultiplexedConnection(pid, tm);
            
            // Setup a peerid
            Peer tr_peer = new Peer(String.Empty, iploc);
            // The encryption key is derived from our own peer id, not from the remote one.
            tr_peer.EncryptionKey = PeerConnection.GetInfoHash(Data.PeerId);

            // New direct connections are built for the given manager and returned unadded; the
            // caller decides through AddPeers.
            return new PeerConnection(pid, tr_peer, false) { TorrentManager = tm };
        }   
 

        /// <summary>
        /// Stops the first match among downloading, uploading and preparing, checked in that order
        /// under the writer lock, and returns false when the content is in none of them. Downloads
        /// and uploads release their slot and stop synchronously through FileShareStop; only the
        /// preparing entry is removed from its table here.
        /// </summary>
        public bool StopFileShare(Guid cid, bool keepState)
        {
            Console.Out.WriteLine("(!)> StopFS of '" + cid + "' - ks: " + keepState);
            
            DownloadingItem dli;
            PreparingItem pi;
            FileShareManager man;
            using (WriterLock mlock = new WriterLock(m_shareLock))
            {
                /// Stop downloading
                if (m_downloading.TryGetValue(cid, out dli))
                {
                    Interlocked.Decrement(ref m_active_download);
                    
                    // keepState false disables fast resume, so the manager's state is not kept for
                    // reuse.
                    if (!keepState)
                        dli.TorrentManager.Settings.FastResumeEnabled = false;

                    FileShareStop(dli.TorrentManager);

                    return true;
                }

                /// Stop Uploading
                if (m_uploading.TryGetValue(cid, out man))
                {
                    Interlocked.Decrement(ref m_active_upload);
                    
                    FileShareStop(man);
                    
                    return true;
                }

                /// Stop Preparing
                if (m_preparing.TryGetValue(cid, out pi))
                {
                    m_preparing.Remove(cid);
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// R?cup?re des infos.
        /// </summary>
        public void Dump()
        {
            // Diagnostic console dump under the reader lock. The engine's torrents are listed one
            // by one only when their count differs from the downloading plus uploading entries,
            // for example when a manager is in the engine but in neither table.
            ReaderLock mlock = new ReaderLock(m_shareLock);
            try
            {
                Console.Out.WriteLine("Nb Torrents FSE: {0} | timer enabled?{1} \r\n",m_fse.Torrents.Count, m_fse.IsRunning);
                if (m_fse.Torrents.Count != m_downloading.Count + m_uploading.Count)
                {
                    foreach (ITorrentManager m in m_fse.Torrents)
                        Console.Out.WriteLine("\r\n\t > Torrent: {0} ({1})", m.Torrent.Name, m.State);
                }
                
                
                Console.Out.WriteLine("\r\nDownloading: {0} / {1} | {2} - {3}", 
                    m_active_download,
                    m_downloading.Count,
                    m_ordered_transfer.Count,
                    m_ft_guard.ThreadState);

                foreach (KeyValuePair<Guid, DownloadingItem> kv2 in m_downloading)
                {
                    Console.Out.WriteLine("\t {0} [{1}%] - {5} - (l:{2}|s:{3})/{4}av - upLTo:{6}", 
                        kv2.Key,
                        kv2.Value.TorrentManager.PieceManager!=null ?
                            kv2.Value.TorrentManager.PieceManager.MyBitField.PercentComplete.ToString()
                            :"-",
                        kv2.Value.TorrentManager.Peers.Leechs(),
                        kv2.Value.TorrentManager.Peers.Seeds(),
                        kv2.Value.TorrentManager.Peers.Available,
                        kv2.Value.TorrentManager.State + ((kv2.Value.TorrentManager.State == TorrentState.Stopped && !kv2.Value.CanBeStart) ? " (Cannot be start)" : ""),
                        kv2.Value.TorrentManager.UploadingTo
                        );

                    PeerConnectionID pid1;
                    Console.Out.WriteLine("-------------- Available -------------------------------");
                    foreach (PeerConnectionID pcid1 in kv2.Value.TorrentManager.Peers.AvailablePeers)
                    {
                        pid1 = pcid1;
                        PeerConnectionBase conn1 = pid1.Peer.Connection;

                        // Relayed peers print as peer id plus multiplexed connection id, direct
                        // peers as their location.
                        if (conn1 != null)
                            Console.Out.WriteLine("\t\t* {0}", pid1.Peer.IsRelayed ? pid1.PeerId + ":" + ((MultiplexedConnection)conn1).ConnectionId : pid1.Peer.Location);
                        else
                            Console.Out.WriteLine("\t\t* {0} - {1}", pid1.PeerId, "Relayed? " + pid1.Peer.IsRelayed);
                    }

                    Console.Out.WriteLine("\n-------------- Connected -------------------------------");
                    foreach (PeerConnectionID pcid2 in kv2.Value.TorrentManager.Peers.ConnectedPeers)
                    {
                        pid1 = pcid2;
                        PeerConnectionBase conn1 = pid1.Peer.Connection;

                        Console.Out.WriteLine("\t\t* {0}:", pid1.Peer.IsRelayed ? pid1.PeerId + ":" + ((MultiplexedConnection)conn1).ConnectionId : pid1.Peer.Location);
                        Console.Out.WriteLine("\t\t\trcv: {0:HH:mm:ss} | sent: {1:HH:mm:ss}",
                            conn1.LastMessageReceived, conn1.LastMessageSent);
                        Console.Out.WriteLine("\t\t\tallowedFast?{0} amchoking?{1} ischoking?{2}",
                            conn1.SupportsFastPeer, conn1.AmChoking, conn1.IsChoking);
                        Console.Out.WriteLine("\t\t\tAmInterested?{0} interested?{1} interestingToMe?{2}",
                            conn1.AmInterested, conn1.IsInterested, conn1.IsInterestingToMe);
                    }
                }

                Console.Out.WriteLine("\nUploading:  {0} / {1}", m_active_upload, m_uploading.Count);

                
                foreach (KeyValuePair<Guid, FileShareManager> kv1 in m_uploading)
                {
                    Console.Out.WriteLine("\t {0} [{1}%] - {5} - (leechers: {2} | seeders: {3}) / {4} ",
                        kv1.Key,
                        kv1.Value.PieceManager != null ?
                            kv1.Value.PieceManager.MyBitField.PercentComplete.ToString() :
                            "-",
                        kv1.Value.Peers.Leechs(),
                        kv1.Value.Peers.Seeds(),
                        kv1.Value.Peers.Available,
                        kv1.Value.State
                        );
                    PeerConnectionID pid1;
                    foreach (PeerConnectionID pcid1 in kv1.Value.Peers.ConnectedPeers)
                    {
                        pid1 = pcid1;
                        PeerConnectionBase conn1 = pid1.Peer.Connection;
                        Console.Out.WriteLine("\t\t* {0}:", pid1.Peer.IsRelayed ? pid1.PeerId + ":" + ((MultiplexedConnection)conn1).ConnectionId : pid1.Peer.Location);
                        Console.Out.WriteLine("\t\t\trcv: {0:HH:mm:ss} | sent: {1:HH:mm:ss} | processing? {2}",
                            pid1.Peer.Connection.LastMessageReceived,
                            pid1.Peer.Connection.LastMessageSent,
                            pid1.Peer.Connection.ProcessingQueue);
                        Console.Out.WriteLine("\t\t\t: AmInterested?{0} interested?{1} interestingToMe?{2}",
                            conn1.AmInterested, conn1.IsInterested, conn1.IsInterestingToMe);
                        Console.Out.WriteLine("\t\t amchoking?{0} ischoking?{1}",
                            conn1.AmChoking, conn1.IsChoking);
                    }
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Exception: {0}", e);
            }
            finally
            {
                mlock.Dispose();
            }
            Console.Out.WriteLine();
        }

        /// <summary>
        /// Thread de gestion des transferts de contenus.
        /// Gère les transferts en cours, et le lancement de nouvelles transferts.
        /// </summary>
        private void GuardFileTransfer()
        {
            // Each pass waits for work, then scans the queue under a reader lock with a one-second
            // timeout. Downloads that are running, paused or hashing count toward wait, and
            // hashing ones may be stopped. Preparing items ask for properties or for their
            // content. Ids found in neither table are dropped. Finally, stopped downloads are
            // started from a chosen index while slots remain.
            do
            {
                lock (m_ordered_transfer)
                {
                    if (m_ordered_transfer.Count == 0)
                    {
                        Console.Out.WriteLine(" GFT > No more receiving File > Sleep");
                        // With an empty queue the thread blocks until DownloadFile, LoadFileShare,
                        // a removal or Stop pulses it.
                        Monitor.Wait(m_ordered_transfer);
                        Console.Out.WriteLine(" GFT > Wake up");
                    }
                    else
                    {
                        long limittime = DateTime.Now.Ticks;
                        Monitor.Wait(m_ordered_transfer, 5000);
                        // Ticks are 100 ns, so 50*1000*1000 ticks is 5 seconds. Example: a pulse
                        // after 1 second leaves 40,000,000 ticks; with all download slots busy,
                        // dividing by 10,000 gives a 4000 ms sleep, so passes are at least 5
                        // seconds apart.
                        long remainTime = 50 * 1000 * 1000 + limittime - DateTime.Now.Ticks;
                        if (m_active_download >= MAX_DOWNLOAD_SLOT && remainTime > 0)
                        {
                            Thread.Sleep((int)remainTime / (1000 * 10));
                        }
                    }

                    // Checked while holding the list monitor, right after Stop's pulse, so
                    // shutdown leaves the loop before touching any table.
                    if (!m_run)
                        break;
                }

                int wait = 0;
                // Per-pass budgets: at most 10 property lookups and 20 content requests. A failed
                // send sets maxAsk to 0 so no further requests go out until the next pass.
                int maxAsk = 20, maxTry=10;
                bool existDownloading = false;
                try
                {
                    ReaderLock mlock = new ReaderLock(m_shareLock, 1000);

                    try
                    {
                        // Cherche le premier en download
                        int indexFirstDownload = m_ordered_transfer.Count - 1;

                        // on parcourt les contenus en fonction de leurs orderes.
                        for (int i = m_ordered_transfer.Count - 1; i >= 0; i--)
                        {
                            // l'element est en download?
                            DownloadingItem ditem;
                            // Walks from newest to oldest. For entries in the downloading table,
                            // running and paused ones fill wait, and others may set
                            // indexFirstDownload.
                            if (m_downloading.TryGetValue(m_ordered_transfer[i], out ditem))
                            {
                                if (ditem.TorrentManager.State == TorrentState.Paused ||
                                    ditem.TorrentManager.State == TorrentState.Downloading
                                    )
                                {
                                    existDownloading = true;
                                    wait++;
                                }
                                else if (ditem.TorrentManager.State == TorrentState.Hashing)
                                {
                                    existDownloading = true;
                                    // When StopPreparation answers true, the hashing manager is
                                    // stopped and its download slot released; otherwise it counts
                                    // as waiting.
                                    if (ditem.StopPreparation)
                                    {
                                        Console.Out.WriteLine("~> Stop prepare of {0} in group {1}",
                                            ditem.TorrentManager.SETorrent.ContentId, ditem.TorrentManager.SETorrent.GroupId);

                                        Interlocked.Decrement(ref m_active_download);
                                        ditem.TorrentManager.Stop();
                                    }
                                    else
                                    {
                                        Console.Out.WriteLine("~> Wait for preparation of {0} in group {1}",
                                            ditem.TorrentManager.SETorrent.ContentId, ditem.TorrentManager.SETorrent.GroupId);

                                        wait++;
                                    }
                                }
                                else
                                {
                                    // Records the lowest index of a startable download seen before
                                    // any running one in this backward walk. Example: queue A, B,
                                    // C with C downloading and B stopped: C sets existDownloading
                                    // first, so B is not recorded and the index stays at 2.
                                    if (!existDownloading && indexFirstDownload > i)
                                    {
                                        indexFirstDownload = i;
                                    }
                                }

                                continue;
                            }

                            // l'element est en preparation?
                            PreparingItem pitem;
                            if (m_preparing.TryGetValue(m_ordered_transfer[i], out pitem))
                            {
                                // A payload is being processed for this item; it is left alone
                                // this pass.
                                if (pitem.IsReceiving)
                                    continue;

                                // properties not received
                                if (pitem.Properties == null &&
                                    maxTry-- > 0 &&
                                    (pitem.LastRequest == 0 || pitem.LastRequest <= DateTime.Now.AddSeconds(-6).Ticks))
                                {
                                    // Stamps the request time with no peer id, so the next
                                    // property lookup for this item waits at least 6 seconds.
                                    pitem.RequestedPeerId = Guid.Empty;

                                    Console.Out.WriteLine("~> Properties of " + pitem.Callback.ContentId + " is null > Ask for them");

                                    // send dl request to group with no result
                                    pitem.Properties = m_itip.GetTransferInfo(pitem.Callback.GroupId, pitem.Callback.ContentId, false);
                                    
                                    // clear last
                                    if (pitem.Properties != null)
                                        pitem.ClearRequestedIds();
                                }

                                // properties received (probably a new one)
                                // an a group message answer can arrive a little bit later...            
                                if (pitem.Properties != null &&
                                    maxAsk-- > 0 &&
                                    (pitem.LastRequest <= 0 || pitem.LastRequest <= DateTime.Now.AddSeconds(-10).Ticks))
                                {
                                    // Small content is fetched from one group member. If no member
                                    // is found and peers were already asked, the asked list is
                                    // cleared and one more pick is tried.
                                    if (pitem.Callback.ExpectedSize <= MAX_PIECE_LENGTH)
                                    {
                                        PeerConnection pair;

                                        if (
                                            !m_cm.TryGetRandomGroupMember(
                                                pitem.Callback.GroupId,
                                                Guid.Empty,
                                                pitem.RequestedPeerIds,
                                                pitem.Try,
                                                out pair)
                                        )
                                        {
                                            // Retry with empty requested id
                                            if (pitem.RequestedPeerIds.Count > 0)
                                            {
                                                pitem.ClearRequestedIds();

                                                m_cm.TryGetRandomGroupMember(
                                                    pitem.Callback.GroupId,
                                                    Guid.Empty,
                                                    pitem.RequestedPeerIds,
                                                    pitem.Try,
                                                    out pair);
                                            }
                                        }

                                        if (pair != null)
                                        {
                                            Console.Out.WriteLine(
                                                pair.PeerId +
                                                " ~> Ask Content with " +
                                                (pitem.Properties.ContainsKey("brid") ? pitem.Properties["brid"] 
                                                : "-") +
                                                "/" +
                                                (pitem.Properties.ContainsKey("rsize") ? pitem.Properties["rsize"]
                                                : "-") +
                                                "/" +
                                                (pitem.Properties.ContainsKey("rsign") ? pitem.Properties["rsign"]
                                                : "-")
                                            );

                                            // The chosen peer is recorded before the send, which
                                            // bumps Try and stamps the time even if the send
                                            // fails.
                                            pitem.RequestedPeerId = pair.PeerId;
                                            // Flag 1 with the item's properties asks the peer for
                                            // the content itself; the reply arrives through
                                            // SimpleFileTransfertReceived.
                                            if (
                                                !m_cm.SendMessage(pair, 
                                                new FileMessage(
                                                    pitem.Callback.ContentId, 
                                                    pitem.Callback.GroupId, 
                                                    (byte)1,
                                                    pitem.Properties),
                                                null,
                                                false
                                                ))
                                            {
                                                // must restart loop to resend
                                                maxAsk = 0;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Large content with properties leaves the preparing table
                                        // and goes to ASyncDownload, where DownloadFile takes the
                                        // torrent path because props are set and the size exceeds
                                        // MAX_PIECE_LENGTH.
                                        using (WriterLock mlock2 = new WriterLock(m_shareLock, 1000))
                                        {
                                            Debug.WriteLine(
                                                "~> Preparation ok for " +
                                                m_ordered_transfer[i]);

                                            m_preparing.Remove(m_ordered_transfer[i]);

                                            ThreadPool.QueueUserWorkItem(
                                                this.ASyncDownload, pitem);
                                        }
                                    }

                                    continue;
                                }

                                continue;
                            }
                            // Le transfert n'a pas été préparé correctement
                            else
                            {
                                // Walking backwards, RemoveAt(i) shifts only entries already
                                // visited.
                                Debug.WriteLine("~> Dead Element ? " + m_ordered_transfer[i]);
                                using (WriterLock mlock3 = new WriterLock(m_shareLock, 1000))
                                    m_ordered_transfer.RemoveAt(i);
                            }
                        }

                        Console.Out.WriteLine("GFT > First index of {0} / {1} with {2} found",
                            indexFirstDownload, m_ordered_transfer.Count, wait);

                        // On a choisi le premier élément à commencer, en supposant que certains sont en cours mais lents.
                        if (indexFirstDownload >= 0 && wait < MAX_DOWNLOAD_SLOT)
                        {
                            // If no candidate index was found (it still points at the last entry),
                            // the forward scan starts from the beginning. Example: 5 entries and
                            // an index of 4 scan from 0.
                            if (indexFirstDownload == m_ordered_transfer.Count - 1)
                                indexFirstDownload=0;

                            // Skips running, paused and hashing downloads and the odd seeding one,
                            // then claims a slot for each remaining download. Starting needs a
                            // positive size and a bitfield, the same test as CanBeStart, and the
                            // scan ends as soon as the slots are full.
                            for (int j = indexFirstDownload; j < m_ordered_transfer.Count; j++)
                            {
                                DownloadingItem ditem;
                                if (m_downloading.TryGetValue(m_ordered_transfer[j], out ditem))
                                {
                                    if (ditem.TorrentManager.State == TorrentState.Paused ||
                                        ditem.TorrentManager.State == TorrentState.Downloading ||
                                        ditem.TorrentManager.State == TorrentState.Hashing
                                    )
                                        continue;

                                    if (ditem.TorrentManager.State == TorrentState.Seeding)
                                    {
                                        // Que sommes-nous ?! il y a un souci sûrement !
                                        Console.Out.WriteLine(" > Downloding FS {0} is in Seeding mode!!",
                                            ditem.TorrentManager.SETorrent.ContentId);
                                        continue;
                                    }

                                    if (!m_run)
                                        break;
                                    // Example: 3 downloads counted become 4, within the cap of 4,
                                    // so the manager starts; the next claim reads 5, is undone,
                                    // and the scan stops.
                                    if (Interlocked.Increment(ref m_active_download) <= MAX_DOWNLOAD_SLOT)
                                    {

                                        if (ditem.TorrentManager.Torrent.Size > 0 && ditem.TorrentManager.Bitfield != null)
                                        {
                                            if (!m_fse.Start(ditem.TorrentManager))
                                                Interlocked.Decrement(ref m_active_download);
                                        }
                                        else
                                            Interlocked.Decrement(ref m_active_download);
                                    }
                                    else
                                    {
                                        Interlocked.Decrement(ref m_active_download);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        mlock.Dispose();
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.Write(String.Format(" GFT > Error: {0}", e));
                }
            } while (m_run);

            try
            {
                System.Console.Out.WriteLine(" GFT > End of Thread");
            }
            catch { }
        }

        /// <summary>
        /// Thread-pool wrapper that hands a prepared item to DownloadFile; anything other than a
        /// PreparingItem is ignored, and errors are traced.
        /// </summary>
        private void ASyncDownload(object opi)
        {
            try
            {
                PreparingItem pitem = opi as PreparingItem;
                if (pitem != null)
                {
                    DownloadFile(pitem.Callback, pitem.Properties, Guid.Empty);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("!> ASdwn: " + e);
            }
        }
    }
}
