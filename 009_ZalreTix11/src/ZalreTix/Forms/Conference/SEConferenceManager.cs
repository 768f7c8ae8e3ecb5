/*
 * Tracks open conference windows and cached history windows, and saves conference data as
 * seconf_{id}.data files in a history folder. Initialize creates the single instance and Get
 * fetches it, so Initialize must run first; FreeResources or Dispose clears it. Incoming peer
 * conference messages and messages sent from a conference's data object both reach
 * MessageSentOrReceivedHandle. That handler moves to the UI thread, finds or creates the
 * ConferenceView for the message's conference id, and appends the message. When a conference
 * window closes or is disposed, its data is written to disk if it received messages, and it leaves
 * the open-window map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.PM;
using ZalreTix.Common.Network;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;

/*
 * 会议
 * */
namespace ZalreTix.Forms.Conference
{
    public class SEConferenceManager : IDisposable
    {
        /// <summary>
        /// The singleton instance. Initialize sets it and Dispose clears it.
        /// </summary>
        private static SEConferenceManager ConferenceManager = null;
        /// <summary>
        /// Holds open conference windows keyed by conference id. Because it is static and readonly,
        /// it also serves as the lock object for creating the singleton.
        /// </summary>
        private static readonly Dictionary<Guid, ConferenceView> m_dicConfView = new Dictionary<Guid, ConferenceView>();
        private readonly string m_history_path;
        /// <summary>
        /// Holds history windows keyed by conference id. Entries are removed again when a window
        /// closes or is disposed.
        /// </summary>
        private readonly Dictionary<Guid, SEConferenceHistoryView> m_dicConfHistView;

        public static SEConferenceManager Initialize(string folderPath, Control parent)
        {
            // The lock ensures that concurrent first calls create only one instance. Later calls
            // ignore their arguments and return the existing instance.
            lock (m_dicConfView)
            {
                if (ConferenceManager == null)
                {
                    ConferenceManager = new SEConferenceManager(folderPath, parent);
                    isInitialized = true;
                }
            }
            return ConferenceManager;
        }

        public static SEConferenceManager Get()
        {
            // Get only works between Initialize and FreeResources; otherwise it throws.
            if (!isInitialized)
                throw new Exception("not_initialized");
            return ConferenceManager;
        }

        public static void FreeResources()
        {
            if (isInitialized)
                ConferenceManager.Dispose();
            isInitialized = false;
        }

        private static bool isInitialized = false;

        
        private Control parentControl = null;

        private SEConferenceManager(string rootPath, Control parent)
        {
            // The history folder is created here, so the file lookups below can rely on it
            // existing.
            m_history_path = Path.Combine(rootPath, "history");
            if (!Directory.Exists(m_history_path))
                Directory.CreateDirectory(m_history_path);
            parentControl = parent;
            // Subscribes to peer conference messages. Dispose removes this same handler.
            SESrv.Instance.ClientObserver.Subcribe2Event(EventType.PeerConfMessageReceived, MessageSentOrReceivedHandle);
            m_dicConfHistView = new Dictionary<Guid, SEConferenceHistoryView>();
        }

        public ConferenceView FindOrCreateConferenceView(List<Guid> pids, out bool created)
        {
            return FindOrCreateConferenceView(pids, Guid.Empty, out created);
        }


        public SEConferenceData GetConferencesHistory(Guid id)
        {
            SEConferenceData confData = null;
            // A missing file returns null rather than throwing. A file that exists but cannot be
            // read is left to Deserialize.
            string fileFullname = Path.Combine(m_history_path, string.Format("seconf_{0}.data", id));
            if (File.Exists(fileFullname))
            {
                confData = SEConferenceData.Deserialize(fileFullname);
            }
            return confData;
        }

        public List<SEConferenceData> GetConferencesHistory()
        {
            List<SEConferenceData> result = null;
            // Returns null, not an empty list, when no history files exist. A file that fails to
            // deserialize is skipped without notice.
            string[] files = Directory.GetFiles(this.m_history_path, "seconf_*.data");
            if (files != null && files.Length > 0)
            {
                result = new List<SEConferenceData>();
                foreach (string file in files)
                {
                    try
                    {
                        SEConferenceData confData = SEConferenceData.Deserialize(file);
                        result.Add(confData);
                    }
                    catch { }
                }
            }
            return result;
        }

        public void DeleteHistory(Guid conferenceId)
        {
            if (conferenceId == Guid.Empty)
                return;
            lock (m_dicConfHistView)
            {
                // FindHistoryView builds and caches a view when the file exists. So the file is
                // deleted only if it was found in the cache or on disk, and an open window for it
                // is closed first.
                SEConferenceHistoryView histView = FindHistoryView(conferenceId);
                if (histView != null)
                {
                    if (histView.Visible)
                        histView.Close();
                    string fileFullName = Path.Combine(m_history_path, string.Format("seconf_{0}.data", conferenceId));
                    FileHelper.SecureFileDelete(fileFullName);
                }
            }
        }

        public SEConferenceHistoryView FindHistoryView(Guid conferenceId)
        {
            SEConferenceHistoryView result = null;
            // A cached view is reused. Otherwise a new view is built only when a history file
            // exists, so an id with no file returns null.
            lock (m_dicConfHistView)
            {
                if (conferenceId != Guid.Empty)
                {
                    if (m_dicConfHistView.ContainsKey(conferenceId))
                    {
                        result = m_dicConfHistView[conferenceId];
                    }
                    else
                    {
                        SEConferenceData confData = GetConferencesHistory(conferenceId);
                        if (confData != null)
                        {
                            result = new SEConferenceHistoryView();
                            result.LoadMessages(confData);
                            m_dicConfHistView.Add(conferenceId, result);
                            // Both Closed and Disposed are hooked. The ContainsKey check in
                            // view_Disposed makes the second notification do nothing.
                            result.Closed += new EventHandler(view_Disposed);
                            result.Disposed += new EventHandler(view_Disposed);
                        }
                    }
                }
            }
            return result;
        }

        void view_Disposed(object sender, EventArgs e)
        {
            SEConferenceHistoryView view = sender as SEConferenceHistoryView;
            if (view != null)
            {
                lock (m_dicConfHistView)
                {
                    // Looks up by the view's ConferenceId, which LoadMessages took from the loaded
                    // data.
                    if (m_dicConfHistView.ContainsKey(view.ConferenceId))
                        m_dicConfHistView.Remove(view.ConferenceId);
                }
            }
        }

        /// <summary>
        /// 根据  peers 和  conferenceId 参数查找  ConferenceView。
        /// 1.conferenceId 不为 Guid.Empty 且已有会话时，直接返回该会话；
        /// 2.否则创建新会话，存在历史记录时载入历史记录；
        /// 3.conferenceId == Guid.Empty且没有历史记录，采用自动创建的方式生成新的值
        /// </summary>
        private ConferenceView FindOrCreateConferenceView(List<Guid> pids, Guid conferenceId, out bool created)
        {
            ConferenceView res = null;
            lock (m_dicConfView)
            {
                // An empty id always leads to a new window, so several unnamed conferences can be
                // open at once.
                if (!m_dicConfView.ContainsKey(conferenceId) || conferenceId == Guid.Empty)
                {
                    created = true;
                    List<PMContact> contacts = new List<PMContact>();
                    foreach (Guid pid in pids)
                    {
                        // Peers not found in the contact list are left out of the participants.
                        PMContact peer = PMZalreTix.Root.PMContacts[pid];
                        if (peer != null)
                            contacts.Add(peer);
                    }
                    PMContact me = PMZalreTix.Root.PMContacts[SESrv.Instance.PeerService.GetLocalPeer().Id];
                    string fileFullName = Path.Combine(this.m_history_path, string.Format("seconf_{0}.data", conferenceId));
                    SEConferenceData confData;
                    if (File.Exists(fileFullName))
                    {
                        confData = SEConferenceData.Deserialize(fileFullName);
                    }
                    else
                    {
                        // New data gets a fresh Guid when none was given. The map key below is the
                        // data's Id, so a later message carrying that Id finds this same window.
                        confData = new SEConferenceData(contacts, me, conferenceId==Guid.Empty?Guid.NewGuid():conferenceId);
                    }
                    res = new ConferenceView();
                    res.ConferenceData = confData;
                    // Hooking the data's send event routes locally sent messages through the same
                    // handler as received ones. That handler re-enters this method with the
                    // conference's id.
                    confData.MessageSentEventHandler += MessageSentOrReceivedHandle;
                    // Dictionary.Add throws if the data's Id is already mapped, for example when a
                    // loaded file carries an Id that is already open.
                    m_dicConfView.Add(confData.Id, res);
                    res.Closed += new EventHandler(newView_Closed);
                    res.Disposed += new EventHandler(newView_Closed);
                }
                else
                {
                    created = false;
                    res = m_dicConfView[conferenceId];
                }
            }
            return res;
        }

        private delegate void MessageReceivedDelegate(object sender, XConfMessageArgs e);
        private void MessageSentOrReceivedHandle(object sender, EventArgs ea)
        {
            if (ea == null || !(ea is XConfMessageArgs))
                return;
            XConfMessageArgs e = ea as XConfMessageArgs;
            //因为会话的创建与接收消息机制关系，所以只能通过回调来创建会话
            if (parentControl != null && parentControl.InvokeRequired)
            {
                // Off the UI thread, the handler queues itself onto the parent control's thread
                // and returns; the queued call then takes the else branch. Without a parent
                // control, it runs directly on the calling thread.
                parentControl.BeginInvoke(new MessageReceivedDelegate(MessageSentOrReceivedHandle), new object[] { sender, e });
            }
            else
            {
                bool created;
                ConferenceView view = FindOrCreateConferenceView(e.Peers, e.ConferenceId, out created);
                view.AddMessage(e);
                // A new window is shown (owned by the parent control when one is set) and an
                // already visible one is activated, so each message brings its conference forward.
                view.SafeShow(parentControl);
                PMContact me = PMZalreTix.Root.PMContacts[SESrv.Instance.PeerService.GetLocalPeer().Id];
                if (e.FromPeer != me.Id)
                {
                }
            }
        }
        void newView_Closed(object sender, EventArgs e)
        {
            lock (m_dicConfView)
            {
                ConferenceView view = sender as ConferenceView;
                if (view != null && m_dicConfView.ContainsKey(view.ConferenceId))
                {
                    // Only conferences that received at least one message are saved. An earlier
                    // file with the same id is overwritten.
                    if (view.ConferenceData.MessagesReceived.Count > 0)
                    {
                        //存储聊天记录
                        string fileFullName = Path.Combine(this.m_history_path, string.Format("seconf_{0}.data", view.ConferenceId));
                        SEConferenceData.Serialize(fileFullName, view.ConferenceData);
                    }
                    // Once removed, the next message for this id opens a fresh window, which loads
                    // the saved file if one was written.
                    m_dicConfView.Remove(view.ConferenceId);
                }
            }
        }


        #region IDisposable 成员

        public void Dispose()
        {
            // Only unsubscribes and clears the static state. Open conference windows and cached
            // history windows are left as they are.
            SESrv.Instance.ClientObserver.Unsubcribe2Event(EventType.PeerConfMessageReceived, MessageSentOrReceivedHandle);
            ConferenceManager = null;
            isInitialized = false;
        }

        #endregion
    }
}
