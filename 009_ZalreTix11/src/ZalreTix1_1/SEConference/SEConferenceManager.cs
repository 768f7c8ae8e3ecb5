/*
 * Keeps one live conference window per conference id and one history window per saved conference,
 * and stores finished conferences as seconf_<id>.data files under a history folder. Initialize
 * creates the single instance and Get returns it. Messages from the peer service and messages sent
 * from a conference both reach MessageSentOrReceivedHandle, which moves the call to the parent
 * control's thread, finds or creates the window, adds the message and shows it. Closing a
 * conference window saves it if it received messages, and FindHistoryView later reloads that file.
 * Locks guard both window maps, and close handlers remove entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Com.EltaNex.Applications.SEConference;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix1_1.SEConference
{

    public class SEConferenceManager
    {

        readonly IPeerService m_ps;
        readonly string m_history_path;
        /// <summary>
        /// Open conference windows keyed by conference id; the dictionary is also the lock object
        /// for every access to it.
        /// </summary>
        readonly Dictionary<Guid, ConferenceView> m_dicConfView;
        /// <summary>
        /// Open history windows keyed by conference id; the dictionary is also the lock object for
        /// every access to it.
        /// </summary>
        readonly Dictionary<Guid, SEConferenceHistoryView> m_dicConfHistView;

        /// <summary>
        /// Signature used to re-post MessageSentOrReceivedHandle through BeginInvoke.
        /// </summary>
        private delegate void MessageReceivedDelegate(object sender, SEConfMessageArgs e);

        private static SEConferenceManager ConferenceManager = null;
        private static bool isInitialized = false;

        readonly Control parentControl = null;

        /// <summary>
        /// Only the first call builds the instance; later calls ignore their arguments and return
        /// the existing one.
        /// </summary>
        public static SEConferenceManager Initialize(IPeerService peerService, String rootPath, Control parent)
        {
            if (ConferenceManager == null)
            {
                ConferenceManager = new SEConferenceManager(peerService, rootPath, parent);
            }

            isInitialized = true;

            return ConferenceManager;
        }

        /// <summary>
        /// Throws until Initialize has run at least once.
        /// </summary>
        public static SEConferenceManager Get()
        {
            if (isInitialized)
                return ConferenceManager;
            else
                throw new Exception("The SEConferenceManager is not initialized");
        }

        /// <summary>
        /// Creates the history folder if it is missing and subscribes to the peer service and to
        /// the static PeerMonitor event, so messages and peer state changes arrive as soon as the
        /// instance exists.
        /// </summary>
        private SEConferenceManager(IPeerService ps, String rootPath, Control parentControl)
        {
            this.m_history_path = Path.Combine(rootPath, "history"); 
            if (!Directory.Exists(m_history_path)) Directory.CreateDirectory(m_history_path);
            this.parentControl = parentControl;
            m_ps = ps;
            m_ps.SEConfMessageReceived += MessageSentOrReceivedHandle;
            PeerMonitor.PeerStateChanged += new EventHandler<PeerStateEventArgs>(PeerMonitor_PeerStateChanged);
            m_dicConfView = new Dictionary<Guid, ConferenceView>();
            m_dicConfHistView = new Dictionary<Guid, SEConferenceHistoryView>();
        }

        /// <summary>
        /// Passes a peer's online state to every open conference window; events whose IsOnline has
        /// no value are ignored.
        /// </summary>
        private void PeerMonitor_PeerStateChanged(object sender, PeerStateEventArgs e)
        {
            lock (m_dicConfView)
            {
                foreach (KeyValuePair<Guid, ConferenceView> pair in m_dicConfView)
                {
                    if (e.IsOnline.HasValue)
                        pair.Value.SetOnLinePeer(e.PeerId, e.IsOnline.Value);
                }
            }
        }

        /// <summary>
        /// Passing Guid.Empty always produces a new conference with a fresh id.
        /// </summary>
        public ConferenceView FindOrCreateConferenceView(List<IPeer> peers, out bool created)
        {
            return FindOrCreateConferenceView(peers, Guid.Empty, out created);
        }

        /// <summary>
        /// Returns null when no file is saved for the id; read errors are not caught.
        /// </summary>
        public SEConferenceData GetConferencesHistory(Guid id)
        {
            SEConferenceData data = null;
            string dataFilePath = Path.Combine(this.m_history_path, string.Format("seconf_{0}.data", id));
            if (File.Exists(dataFilePath))
            {
                data = SEConferenceData.Deserialize(dataFilePath);
            }
            return data;
        }

        /// <summary>
        /// Returns null rather than an empty list when the folder has no matching files; files that
        /// fail to deserialize are skipped.
        /// </summary>
        public List<SEConferenceData> GetConferencesHistory()
        {
            List<SEConferenceData> lstData = null;
            string[] lstFiles = Directory.GetFiles(this.m_history_path, "seconf_*.data");
            if (lstFiles != null && lstFiles.Length > 0)
            {
                lstData = new List<SEConferenceData>();
                foreach (string file in lstFiles)
                {
                    try
                    {
                        SEConferenceData data = SEConferenceData.Deserialize(file);
                        lstData.Add(data);
                    }
                    catch
                    {
                        //That is not a valid file
                        //We ignore it.
                    }
                }
            }

            return lstData;
        }

        /// <summary>
        /// The file is deleted only when FindHistoryView returns a view, which happens when a
        /// window is cached or the saved file loads; a visible history window is closed first.
        /// </summary>
        public void DeleteHistory(Guid conferenceId)
        {
            if (conferenceId == Guid.Empty)
                return;
            lock (m_dicConfHistView)
            {
                SEConferenceHistoryView view = FindHistoryView(conferenceId);
                if (view != null)
                {
                    if (view.Visible)
                        view.Close();
                    string dataFilePath = Path.Combine(this.m_history_path, string.Format("seconf_{0}.data", conferenceId));
                    FileHelper.SecureFileDelete(dataFilePath);
                }
            }
        }

        /// <summary>
        /// Reuses a cached window; otherwise builds one from the saved file and caches it. Returns
        /// null for Guid.Empty or when nothing is saved for the id.
        /// </summary>
        public SEConferenceHistoryView FindHistoryView(Guid conferenceId)
        {
            SEConferenceHistoryView view = null;
            lock (m_dicConfHistView)
            {
                if (conferenceId != Guid.Empty)
                {
                    if (this.m_dicConfHistView.ContainsKey(conferenceId))
                    {
                        view = this.m_dicConfHistView[conferenceId];
                    }
                    else
                    {
                        SEConferenceData confData = GetConferencesHistory(conferenceId);
                        if (confData != null)
                        {
                            view = new SEConferenceHistoryView();
                            view.LoadMessages(confData);
                            this.m_dicConfHistView.Add(conferenceId, view);
                            // Both events remove the entry, so a window that is closed or disposed
                            // is rebuilt from file on the next request.
                            view.Closed += view_Disposed;
                            view.Disposed += view_Disposed;
                        }
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// Handles both Closed and Disposed; the key check makes the second call do nothing.
        /// </summary>
        private void view_Disposed(object sender, EventArgs e)
        {
            SEConferenceHistoryView view = sender as SEConferenceHistoryView;
            if (view != null)
            {
                lock (m_dicConfHistView)
                {
                    if (m_dicConfHistView.ContainsKey(view.ConferenceId))
                        m_dicConfHistView.Remove(view.ConferenceId);
                }
            }
        }

        /// <summary>
        /// A new window is built when the id is unknown or is Guid.Empty; each given peer is
        /// replaced by the instance the peer service returns for its id. Example: an unknown id X
        /// with a saved file gets its data from that file, and without a file it gets new data
        /// under X.
        /// </summary>
        public ConferenceView FindOrCreateConferenceView(List<IPeer> peers, Guid conferenceId, out bool created)
        {
            ConferenceView tmpConfView = null;
            lock (m_dicConfView)
            {
                if (!m_dicConfView.ContainsKey(conferenceId) || conferenceId == Guid.Empty)
                {
                    created = true;
                    List<IPeer> correctedPeersList = new List<IPeer>();
                    foreach (IPeer peer in peers)
                    {
                        correctedPeersList.Add(m_ps.FindOrCreatePeer(null, peer.Id, peer));
                    }
                    string dataFilePath = Path.Combine(this.m_history_path, string.Format("seconf_{0}.data", conferenceId));

                    SEConferenceData confData;
                    if (File.Exists(dataFilePath))
                    {
                        confData = SEConferenceData.Deserialize(dataFilePath);
                    }
                    else
                    {
                        confData = new SEConferenceData(correctedPeersList, m_ps.Local, conferenceId == Guid.Empty ? Guid.NewGuid() : conferenceId, m_ps);
                    }
                    tmpConfView = new ConferenceView();
                    tmpConfView.ConferenceData = confData;
                    confData.MessageSentEventHandler += MessageSentOrReceivedHandle;
                    // Keyed by confData.Id: for a loaded file this is the saved id, and for a
                    // Guid.Empty request it is a new Guid, so later lookups by that id return this
                    // window.
                    m_dicConfView.Add(confData.Id, tmpConfView);
                    tmpConfView.Closed += newView_Closed;
                    tmpConfView.Disposed += newView_Closed;
                }
                else
                {
                    created = false;
                    tmpConfView = m_dicConfView[conferenceId];
                }
                return tmpConfView;
            }
        }

        /// <summary>
        /// Called by the peer service and by SendMessage's event; when the parent control reports
        /// InvokeRequired, the call is re-posted to its thread and returns at once without waiting.
        /// </summary>
        private void MessageSentOrReceivedHandle(object sender, SEConfMessageArgs e)
        {
            if (parentControl != null && parentControl.InvokeRequired)
            {
                parentControl.BeginInvoke(new MessageReceivedDelegate(this.MessageSentOrReceivedHandle), new object[] { sender, e });
            }
            else
            {
                bool created;
                SEConference.ConferenceView view = FindOrCreateConferenceView(e.Peers, e.ConferenceId, out created);
                // Registers the message's sender with the peer service by id before the message is
                // added.
                m_ps.FindOrCreatePeer(null, e.Message.FromPeer.Id, e.Message.FromPeer);
                view.AddMessage(e.Message);
                // The parent control is the window's owner; after showing, the window flashes only
                // when the sender id differs from Data.PeerId.
                view.SafeShow(parentControl);

                //flash the notifier when message is not send by me
                if (e.Message.FromPeer.Id != Data.PeerId)
                {
                    if (view != null)
                    {
                        view.StartFlash();
                    }
                }
            }
        }

        /// <summary>
        /// Saves only if MessagesReceived is non-empty, so a conference reopened from file and
        /// closed with no new messages is not rewritten. The window is then dropped from the map,
        /// and the key check stops the second event (Closed and Disposed both call this) from
        /// saving again.
        /// </summary>
        void newView_Closed(object sender, EventArgs e)
        {
            lock (m_dicConfView)
            {
                ConferenceView view = sender as ConferenceView;
                if (view != null && m_dicConfView.ContainsKey(view.ConferenceId))
                {
                    if (view.ConferenceData.MessagesReceived.Count > 0)
                    {
                        string dataFilePath = Path.Combine(this.m_history_path, string.Format("seconf_{0}.data", view.ConferenceId));
                        SEConferenceData.Serialize(dataFilePath, view.ConferenceData);
                    }
                    m_dicConfView.Remove(view.ConferenceId);
                }
            }
        }
    }
}
