/*
 * A WinForms pane that searches for peers or groups by keyword on the LAN and/or the Internet,
 * lists the hits with check boxes, and adds the checked ones locally. InitPane must supply the
 * peer and group services first, because launchSearch throws without them. A start click
 * atomically sets m_check, resets m_result_list and runs Search on a worker thread. Search fires
 * discovery calls tagged with one fresh Guid, sleeps through fixed waits and resets m_check when
 * it ends. Results reach AddResults, which marshals to the UI thread and uses m_result_list to
 * skip ids already shown. The save click stops the search, commits the checked items in NewSave
 * and raises Found.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Com.EltaNex.Common.ToolBox;
using System.Threading;
using System.Drawing.Imaging;
using System.Diagnostics;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using SEInterfaces.MsgBox;
using Com.EltaNex.UI;
using Com.EltaNex.Common.UI;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Localization;
using System.Reflection;
using System.Runtime.InteropServices;
using Com.EltaNex.Common.CalneDex;

using Characteristics = SEInterfaces.PeerCharacteristic;
using Global = Com.EltaNex.Common.Global;
using ToolBox = Com.EltaNex.Common.ToolBox;
namespace ZalreTix1_1.UI.Panes
{
    public class FindPane : UserControl
    {
        /// <summary>
        /// Backing field for BackButton; FillPane copies it into the cancel button's Visible
        /// property.
        /// </summary>
        private bool backButton;

        /// <summary>
        /// Taken as the inverse of GroupSearch in launchSearch and read by Search on the worker
        /// thread, so changing GroupSearch during a search does not change which service is
        /// queried.
        /// </summary>
        private bool m_peer_search = false;
        /// <summary>
        /// Set by launchSearch and nulled at the end of Search; StopSearch interrupts or aborts the
        /// thread it refers to.
        /// </summary>
        private Thread m_search_thread = null;

        // events
        // Raised when a Peer or a Group is found and added to the current Space
        public event EventHandler<FoundEventArgs> Found;
        /// <summary>
        /// Raises Found only when at least one handler is attached.
        /// </summary>
        protected void OnFound(FoundEventArgs args)
        {
            if (Found != null)
                Found(this, args);
        }

        // Selected objects
        readonly List<ISEObject> selectedObject = null;

        // True if searching groups, false if searching peers.
        private bool groupSearch = true;

        /// <summary>
        /// Search state flag: 0 when idle, 1 while a search runs. The start click sets it with
        /// CompareExchange and the finally block of Search puts it back to 0.
        /// </summary>
        private int m_check = 0;

        // Group Service & Peer Service
        private IGroupService m_gs = null;
        private IPeerService m_ps = null;

        /// <summary>
        /// Ids already added to the list during the current search. It stays null until the first
        /// search starts, is cleared at each start, and AddResults locks on it.
        /// </summary>
        private List<Guid> m_result_list = null;
        /// <summary>
        /// Initializes a new instance of the FindPane class
        /// </summary>
        public FindPane()
        {
            InitializeComponent();

            // Assigned once here; saves clear and refill it, and Found hands it to listeners.
            selectedObject = new List<ISEObject>();

            // Set icons
            ImageHelper.SetImageToButton(findStartBtn, ZalteVanImageIndex.SearchGo, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(findSaveBtn, ZalteVanImageIndex.UserAdd, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(findCnclBtn, ZalteVanImageIndex.Arrow_Left, ContentAlignment.MiddleLeft);

            // Localize controls
            LocalizedString.LocalizeComponents(this);
        }

        /// <summary>
        /// True if the page is in group search mode
        /// </summary>
        public bool GroupSearch
        {
            get { return groupSearch; }
            set { groupSearch = value; }
        }

        /// <summary>
        /// True if the back button must be visible
        /// </summary>
        public bool BackButton
        {
            get { return backButton; }
            set { backButton = value; }
        }

        /// <summary>
        /// Return the added object (new peers or new group)
        /// </summary>
        public List<ISEObject> SelectedObject
        {
            get { return selectedObject; }
        }

        // Raised when the back button is clicked
        public event EventHandler Back;
        protected virtual void OnBack()
        {
            if (Back != null)
            {
                Back(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Initialise the search pane with the Peer Service and the Group Service
        /// </summary>
        /// <param name="ps">the Peer Service</param>
        /// <param name="gs">the Group Service</param>
        public void InitPane(IPeerService ps, IGroupService gs)
        {
            m_ps = ps;
            m_gs = gs;
            // The list control gets the same services so it can work with the objects it shows.
            usersListControl1.Init(m_ps, gs);
        }

        /// <summary>
        /// Fill the pane
        /// </summary>
        public void FillPane()
        {
            // Sets the save button caption for the current mode; the comment label is visible only
            // in group mode.
            if (GroupSearch)
            {
                findSaveBtn.Text = LocalizedString.Get("Button.FindGroupAdd");
                commentLbl.Visible = true;
            }
            else
            {
                findSaveBtn.Text = LocalizedString.Get("Button.FindUserAdd");
                commentLbl.Visible = false;
            }
            findCnclBtn.Visible = BackButton;

            // Resets the list, the result label and the query text, then focuses the query box so
            // the user can type at once.
            usersListControl1.Clear();
            findResultLbl.Text = "";

            findText.Text = "";
            findText.Focus();
            findText.Select();
        }


        /// <summary>
        /// Called when a result is available
        /// </summary>
        public void AddResults(Guid fpid, IList results)
        {
            Guid current_id;
            // Set when the "no_result" row is added; it makes the status label read
            // "search_finished" instead of a count.
            bool alreadyWaitMsgAdded = false;

            MethodInvoker mi = null;

            // Ignores results that arrive before the first search has created the list.
            if (m_result_list == null)//this should not occur, but...
                return;

            // Search calls this from the worker thread, so the call is posted to the UI thread
            // with the same arguments and the caller does not wait for the list to update.
            if (InvokeRequired)
            {
                if (mi == null)
                    mi = delegate()
                    {
                        AddResults(fpid, results);
                    };

                BeginInvoke(mi);
                return;
            }

            try
            {
                lock (m_result_list)
                {
                    // A disabled list holds only the "no_result" row, so the first real batch
                    // clears that row and enables the list again.
                    if (!usersListControl1.Enabled)
                    {
                        usersListControl1.Clear();
                        usersListControl1.Enabled = true;
                    }

                    // Change notifications are turned off while the batch is added and turned back
                    // on just before sorting.
                    usersListControl1.EnableChangesRaising = false;

                    foreach (object obj in results)
                    {
                        // Peer results are skipped when their id is empty, already listed, or
                        // equal to the local peer's own id.
                        if (obj is IPeer &&
                            (current_id = (obj as IPeer).Id) != Guid.Empty &&
                            !m_result_list.Contains(current_id) &&
                            current_id != Global.Data.PeerId)
                        {

                            IPeer p = obj as IPeer;

                            // For a peer known locally, the stored copy replaces the search
                            // result, so its local characteristics decide the row's state.
                            if (m_ps.IsKnownPeer(p.Id))
                            {
                                // get peer in VS
                                p = m_ps.LoadPeerById(p.Id);

                                bool rejectedByRemote = (p.Characteristics & Characteristics.RejectedByRemoteUser) == Characteristics.RejectedByRemoteUser;
                                bool blockedByMe =   
                                    (p.Characteristics & Characteristics.BlockedByMe) == Characteristics.BlockedByMe;
                                bool rejectedByMe =   
                                    (p.Characteristics & Characteristics.RejectedByMe) == Characteristics.RejectedByMe;

                                // Only the peer whose id equals fpid gets its name and description
                                // refreshed from the result. Search passes Guid.Empty, and empty
                                // ids are filtered above, so those batches never enter this
                                // branch.
                                if (p.Id == fpid)
                                {
                                    if (p.Name != (obj as IPeer).Name || p.Description != (obj as IPeer).Description)
                                    {
                                        p.Name = (obj as IPeer).Name;
                                        p.Description = (obj as IPeer).Description;
                                    }
                                }

                                // A known peer is listed only if it is deleted, rejected by either
                                // side, or blocked by me. Otherwise it is already a working
                                // contact and is skipped.
                                if (!(p.IsDeleted || rejectedByRemote || blockedByMe || rejectedByMe))
                                {
                                    // else he is in my list (not rejected by me, neither rejected by him)
                                    // nothing to do
                                    continue; // look next result
                                }
                            }

                            // The id is recorded before the row is added, so a later batch holding
                            // the same peer skips it.
                            m_result_list.Add(current_id);

                     // The row starts checked when the peer monitor already knows the peer and the
                     // remote user has not rejected us.
                     bool   checkedState =     //this peer is known and already in VS and it is not rejected ==> in my list
                                    (Global.PeerMonitor.IsKnown(current_id) && 
                                     (p.Characteristics & Characteristics.RejectedByRemoteUser) != Characteristics.RejectedByRemoteUser);

                            bool checkable =  // neither blocked nor rejected by me: we can ask him
                                (p.Characteristics & Characteristics.BlockedByMe) != Characteristics.BlockedByMe &&
                                                                (p.Characteristics & Characteristics.RejectedByMe) != Characteristics.RejectedByMe;

                            usersListControl1.AddObject(p,
                                (checkedState ? CheckState.Checked : CheckState.Unchecked),
                                checkable, -1);
                        }
                        else if (obj is IGroup &&
                            (current_id = (obj as IGroup).Id) != Guid.Empty &&
                            !m_result_list.Contains(current_id) && (obj as IGroup).Type != GroupType.LogicalTransparency)
                        {

                            // Group results are skipped when their id is empty, already listed, or
                            // the group type is LogicalTransparency.
                            IGroup g = obj as IGroup;

                            // known group: return the group in VS 
                            // check if we already know this group (local characteristics)

                            var gLocal = m_gs.LoadGroupById(g.Id);

                            // A locally stored copy replaces the result so local characteristics
                            // are shown. A group that the service already reports as known is not
                            // listed at all.
                            if (gLocal != null)
                            {
                                g = gLocal; // local characteristics
 
                                if (m_gs.IsKnownGroup(g.Id))
                                    continue;
                            }

                            // else the group is unknown
                            // the group can be in the deleted group list (removed group)
                            // the group can be a freeshare group - no control
                            m_result_list.Add(current_id);

                            // Group rows are always checkable and start checked when the peer
                            // monitor knows the group.
                            usersListControl1.AddObject(g,
                                (Global.PeerMonitor.KnowGroup(current_id) ?
                                 CheckState.Checked : CheckState.Unchecked),
                                true,
                                -1);
                        }
                        else if (results.Count == 1 && usersListControl1.Count == 0)
                        {
                            // Reached when a batch holds a single item that is neither a usable
                            // peer nor a group and the list is still empty. For example, Search
                            // ends with no ids, passes ["-"], the string fails both branches,
                            // Count is 1, so this row is added and the list disabled.
                            usersListControl1.AddText(LocalizedString.Get("no_result"), CheckState.Unchecked, false);
                            usersListControl1.Enabled = false;
                            alreadyWaitMsgAdded = true;
                        }
                    }

                    usersListControl1.EnableChangesRaising = true;
                    usersListControl1.Sort();
                    // The count covers the whole search, not just this batch: batches adding 3 and
                    // then 2 new ids show 5.
                    if (alreadyWaitMsgAdded)
                        findResultLbl.Text = LocalizedString.Get("search_finished");

                    else
                        findResultLbl.Text = 
                            LocalizedString.Get(!GroupSearch ? "n_peer_found" : "n_group_found", m_result_list.Count);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }


        /// <summary>
        /// The same button starts a search and stops a running one.
        /// </summary>
        private void findStartBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (!StringUtilities.IsValid(findText.Text))
                {
                    MessageBoxHelper.Get().ShowAlert("invalid_search_req");
                    return;
                }

                // If m_check is already 1, a search is running and this click only stops it.
                // Otherwise the flag turns from 0 to 1 atomically, so two quick clicks cannot
                // start two threads.
                if (Interlocked.CompareExchange(ref m_check, 1, 0) == 1)
                {
                    StopSearch();
                    return;
                }

                // Query editing and saving stay disabled until StopSearch restores them.
                findText.Enabled = false;
                findSaveBtn.Enabled = false;

                findStartBtn.Text = LocalizedString.Get("Button.FindStop");
                ImageHelper.SetImageToButton(findStartBtn, ZalteVanImageIndex.Stop, ContentAlignment.MiddleLeft);

                findResultLbl.Text = "";
                usersListControl1.Enabled = true;
                usersListControl1.Clear();
                // The list has to exist and be empty before the worker starts, since both
                // AddResults and the finally block of Search read it.
                if (m_result_list == null)
                    m_result_list = new List<Guid>();
                else
                    m_result_list.Clear();

               launchSearch();

                // Marquee style shows activity without a known end; StopSearch switches back to
                // Blocks.
                progressBar.Style = ProgressBarStyle.Marquee;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        /// <summary>
        /// LaunchSearch
        /// </summary>
        private void launchSearch()
        {
            // Requires InitPane to have supplied both services.
            if (m_ps == null ||
                m_gs == null)
            {
                throw new Exception("not_initialized");
            }

            // '*' wildcards become '%' before querying, e.g. "jo*" becomes "jo%".
            string sValue = findText.Text.Replace('*', '%');

            m_peer_search = !GroupSearch;

            m_search_thread = new Thread(new ParameterizedThreadStart(Search));

            // The query string is handed to Search as its object argument.
            m_search_thread.Start(sValue);
        }

        /// <summary>
        /// NewSave
        /// </summary>
        private void NewSave()
        {
            // This local hides the field of the same name. It stays true unless a checked item is
            // a group, and is passed to FoundEventArgs as is.
            bool groupSearch = true;
            // Asked for at most once per save, then reused for every peer that needs an acceptance
            // request.
            string message = null;
            IList<object> results = usersListControl1.CheckedItems;

            // With nothing checked there is nothing to commit and Found is not raised.
            if (results == null || results.Count <= 0)
                return;

            // Items already in selectedObject are skipped. The casts expect every checked item to
            // be an ISEObject.
            foreach (object result in results)
                if (!selectedObject.Contains((ISEObject)result))
                {
                    selectedObject.Add((ISEObject)result);

                    if (result is IPeer)
                    {
                        IPeer taCurrent = (IPeer)result;

                        if (taCurrent.IsDeleted)
                            taCurrent.Undelete();

                        // A request is sent only when the peer is neither accepted nor already has
                        // a request pending.
                        if ((taCurrent.Characteristics & Characteristics.Accepted) != Characteristics.Accepted &&
                            (taCurrent.Characteristics & Characteristics.AcceptationSent) != Characteristics.AcceptationSent)
                        {
                            // The first peer that needs a request opens a modal message editor
                            // without a cancel button, and its text is used for the rest.
                            if (message == null)
                            {
                                MessageEditorPaneExt MEPE = new MessageEditorPaneExt();
                                MEPE.ShowCancelButton = false;
                                MEPE.Embed().ShowDialog();
                                message = MEPE.Message;
                            }
                            ((IPeer)result).SendAcceptationRequest(message);
                        }

                        ((IPeer)result).CommitLocally();
                    }
                    else if (result is IGroup)
                    {
                        IGroup gsCurrent = (IGroup)result;
                        ToolBox.Assert.IsValid(gsCurrent);
                        groupSearch = false;
                        // When no local copy exists, the search result itself is committed, after
                        // missing Key or IV values are set to arrays of the group manager's key
                        // and block sizes.
                        IGroup gLocal = m_gs.LoadGroupById(gsCurrent.Id);
                        bool commit = false;
                        if (gLocal == null)// we don't actually own this code
                        {
                            // the group will remain unknown until a peer sends us a packet with the code
                            // unknownGroup identified with groupID cannot be stored     
                            gLocal = gsCurrent; //uses an actual stub
                            if (gsCurrent.Key == null)
                                gLocal.Key = new byte[Com.EltaNex.Common.GroupService.GroupManager.SYMALGO_KEY_SIZE];
                            if (gsCurrent.IV == null)
                                gLocal.IV = new byte[Com.EltaNex.Common.GroupService.GroupManager.SYMALGO_BLOCK_SIZE];
                            commit = true;
                        }
                        else if (gLocal.IsEarly)
                        {
                            // if group is early not working on it (requesting group characteristic elements)
                            commit = true;
                        }

                        // The commit goes through gsCurrent, the checked result object, not
                        // through gLocal.
                        if (gsCurrent != null)
                        {
                            if (gsCurrent.IsDeleted)
                                gsCurrent.Undelete();

                            if (commit)
                                gsCurrent.CommitLocally();
                        }
                    }
                }

            // Clicking cancel stops the search and raises Back before Found is raised below.
            if (findCnclBtn.Enabled)
                findCnclBtn.PerformClick();

            if (selectedObject != null && selectedObject.Count > 0)
            {
                OnFound(
                    new FoundEventArgs(selectedObject, groupSearch));
            }
        }

        /// <summary>
        /// Event handler, called when "save" button is clicked
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void findSaveBtn_Click(object sender, EventArgs e)
        {
            // Cleared so Found carries only what this save adds. The search is stopped before
            // anything is committed.
            selectedObject.Clear();

            StopSearch();

            try
            {
                NewSave();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }


        /// <summary>
        /// Cancel button click: return to the main page
        /// </summary>
        /// <param name="sender"> not used</param>
        /// <param name="e"> not used</param>
        private void findCnclBtn_Click(object sender, EventArgs e)
        {
            try
            {
                StopSearch();

                OnBack();
            }
            catch (Exception ex)
            {
                // Errors are only traced, and only in debug mode.
                Trace.WriteLineIf(Data.DebugMode,
                    String.Format("{0}", ex));
            }
        }

        /// <summary>
        /// User pressed enter when typing the search request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void findText_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter acts like the start button, so it also stops a running search.
            if (e.KeyChar == '\r') // user pressed enter
                findStartBtn_Click(sender, e);
        }

        /// <summary>
        /// Search for peer/group
        /// </summary>
        /// <param name="req">the keyword</param>
        private void Search(Object req)
        {
            // Start of the 5 second Internet wait budget.
            DateTime startTime = DateTime.Now;

            // One id tags every discovery call of this search.
            Guid guid = Guid.NewGuid();
            string sRequest = req as string;

            try
            {
                // With neither network selected nothing is queried, but the finally block still
                // resets the UI and shows the "no_result" row.
                if (!LANCB.Checked && !InternetCB.Checked)
                    return;

                // A first LAN pass, with the query prefixed by "lan:".
                if (LANCB.Checked)
                    if (m_peer_search)
                        m_ps.DiscoverPeers(guid, "lan:" + sRequest);

                    else
                        m_gs.DiscoverGroups(guid, "lan:" + sRequest);

                if (InternetCB.Checked)
                {
                    if (m_peer_search)
                    {
                        // Peer search on the Internet runs both a "wan:" discovery and a direct
                        // WAN lookup. Each returned entry must carry "id", "name", "description"
                        // and "pk" keys, and an id that cannot be parsed throws and ends the
                        // search through the catch.
                        m_ps.DiscoverPeers(guid, "wan:" + sRequest);
                        List<Dictionary<string, string>> peerList = Global.PeerMonitor.SearchPeerOnWAN(sRequest);
                        if (peerList != null)
                        {
                            ArrayList peers = new ArrayList(peerList.Count);
                            foreach (Dictionary<string, string> peer in peerList)
                            {
                                Guid uuid = new Guid(peer["id"]);
                                peers.Add(m_ps.CreatePeer(uuid, peer["name"], null, peer["description"], peer["pk"]));
                            }
                            // Guid.Empty as fpid means no listed peer gets its name refreshed.
                            AddResults(Guid.Empty, peers);
                        }
                    }
                    else
                        m_gs.DiscoverGroups(guid, "wan:" + sRequest);

                    int millSecInternetWait = 5000; //Hard configured to 5 sec

                    // The wait is cut by the time already used: 1200 ms spent leaves a 3800 ms
                    // sleep, and more than 5000 ms spent means no sleep.
                    millSecInternetWait -= (int)(DateTime.Now - startTime).TotalMilliseconds;

                    if (millSecInternetWait > 0)
                        Thread.Sleep(millSecInternetWait);
                }

                // The LAN discovery is repeated with the same id after the Internet wait.
                if (LANCB.Checked)
                    if (m_peer_search)
                        m_ps.DiscoverPeers(guid, "lan:" + sRequest);

                    else
                        m_gs.DiscoverGroups(guid, "lan:" + sRequest);

                // A last 5 second window for replies. StopSearch interrupting this sleep lands in
                // the catch below.
                Thread.Sleep(5000);
            }
            catch (Exception ex)
            {
                // A ThreadInterruptedException is the normal outcome of StopSearch; any other
                // error is written to the console.
                if (!(ex is ThreadInterruptedException))
                    Console.Out.WriteLine("Error during Peer Search: {0}", ex);

            }
            finally
            {
                // Runs on every exit path; from the worker thread StopSearch posts itself to the
                // UI thread.
                StopSearch();

                // With no id collected, a single "-" item makes AddResults show the "no_result"
                // row.
                if (m_result_list.Count == 0)
                {
                    ArrayList noResult = new ArrayList(1);
                    noResult.Add("-");
                    AddResults(Guid.Empty, noResult);
                }

                m_search_thread = null;
                // Clears the flag so the next start click begins a new search.
                Interlocked.Exchange(ref m_check, 0);
            }
        }

        private void StopSearch()
        {
            MethodInvoker mi = null;
            // Work on controls and on the thread handle is moved to the UI thread; the worker does
            // not wait for it.
            if (InvokeRequired)
            {
                if (mi == null)
                    mi = delegate()
                {
                    StopSearch();
                };

                BeginInvoke(mi);
                return;
            }

            // stop the thread
            if (m_search_thread != null)
            {
                // A sleeping thread is interrupted, which throws ThreadInterruptedException inside
                // Search; a thread in any other state is aborted.
                if (m_search_thread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                    m_search_thread.Interrupt();

                else
                    m_search_thread.Abort();
            }

            findText.Enabled = true;
            findStartBtn.Enabled = true;

            findStartBtn.Text = LocalizedString.Get("Button.FindStart");
            ImageHelper.SetImageToButton(findStartBtn, ZalteVanImageIndex.SearchGo, ContentAlignment.MiddleLeft);

            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
        }

        /// <summary>
        /// View is shown to the user.
        /// </summary>
        public void LoadPane()
        {
            // Enter triggers the start button, Save stays off until something is checked, and any
            // old search is stopped before the pane is reset.
            FormHelper.SetDefaultButton(this, findStartBtn);
            findSaveBtn.Enabled = false;
            findStartBtn.Enabled = true;
            StopSearch();
            FillPane();

        }

        /// <summary>
        /// Action is currently deactivated.
        /// </summary>
        public void UnLoadPane()
        {
            // Drops the default button and stops any search when the pane is hidden.
            FormHelper.SetDefaultButton(this, null);
            StopSearch();
        }

        /// <summary>
        /// Called when a user is checked or unchecked.
        /// Under this event we treat LAN unknown groups,
        /// LAN unknown peers, LAN rejected groups, LAN rejected peers.
        /// WAN peers are known and either accepted or not.
        /// Already added and known peers and groups are read only and NOT checkable.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void usersListControl1_ItemCheck(object sender, UserListItemCheckedArgs e)
        {
            try
            {
                // For editable rows, Save is enabled only while at least one row is checked.
                if (!e.IsReadOnly)
                {
                    findSaveBtn.Enabled = usersListControl1.CheckedItems.Count > 0;
                }
                else if (e.FSObject != null)
                {
                    if (e.FSObject is IPeer)
                    {
                        // ...it was known peer in the past (exists locally). 
                        //a) I wan't to block him and ask him again. 
                        //b) I rejected her in the past and she asks me again.
                        IPeer p = (IPeer)e.FSObject;
                        // Only peers stored locally are handled. Blocked by me brings up an alert;
                        // rejected by me asks to confirm, and on OK or Yes sends a positive
                        // acceptance response and removes the row.
                        bool known = m_ps.IsKnownPeer(p.Id);
                        if (known)
                        {
                            IPeer originalP = m_ps.LoadPeerById(p.Id);
                            if ((originalP.Characteristics & (Characteristics.BlockedByMe)) == Characteristics.BlockedByMe)
                                MessageBoxHelper.Get().ShowAlert(this.Handle, "Message.User.RefuseRemote", originalP.Name);

                            else if ((originalP.Characteristics & (Characteristics.RejectedByMe)) == Characteristics.RejectedByMe)
                            {
                                DialogResult dr = 
                                    MessageBoxHelper.Get().AskConfirm(this.Handle, "Message.User.Refuse2", originalP.Name);

                                if (dr == DialogResult.OK || dr == DialogResult.Yes)
                                {
                                    originalP.SendAcceptationResponse(true, true);
                                    usersListControl1.RemoveObjectAt(e.Index);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (e.FSObject is IGroup)
                        {
                            // the user previously rejected this group and wants to be acceptd !!!
                            IGroup g = (IGroup)e.FSObject;

                            bool bShowMsg = false;
                            // A null AmRegistered leads to an alert when a resend request is
                            // flagged or the membership is revoked. False offers to ask to join
                            // again, and true does nothing.
                            var amRegistered = g.AmRegistered;
                            if (!amRegistered.HasValue)
                            {
                                if ((g.Characteristics & SEInterfaces.GroupCharacteristic.ResendRequest) == SEInterfaces.GroupCharacteristic.ResendRequest)
                                    MessageBoxHelper.Get().ShowAlert(this.Handle, "Message.AskJoinRefused");

                                else if (g.AmRevoked)
                                    MessageBoxHelper.Get().ShowAlert(this.Handle, "Message.Group.Revoked");
                            }
                            else if (!amRegistered.Value)
                                bShowMsg = true;
                            // I'm rejected, and want to retry --> send group membership request
                            if (bShowMsg)
                            {
                                DialogResult dr = MessageBoxHelper.Get().AskConfirm(this.Handle, "Message.Group.Refused2", g.Name);
                                if (dr == DialogResult.OK || dr == DialogResult.Yes)
                                {
                                    // On confirmation the resend flag is cleared, the local peer
                                    // is removed from the group locally and the group committed.
                                    // The row is then re-added as checkable at index 0 and
                                    // checked.
                                    g.Characteristics &= ~SEInterfaces.GroupCharacteristic.ResendRequest;
                                    g.DeletePeerLocally(m_ps.Local.Id, false);
                                    g.CommitLocally();
                                    usersListControl1.RemoveObjectAt(e.Index);
                                    usersListControl1.AddObject(g, CheckState.Unchecked, true, 0);
                                    usersListControl1.SetItemCheckState(0, CheckState.Checked);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("usersListControl1_ItemChecked: " + ex);
            }
        }
        #region Control Stuff
        /// <summary>
        /// Designer container for components; Dispose frees it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label findLbl;
        private System.Windows.Forms.Button findSaveBtn;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button findCnclBtn;
        private System.Windows.Forms.Label commentLbl;
        private System.Windows.Forms.CheckBox InternetCB;
        private System.Windows.Forms.CheckBox LANCB;
        private System.Windows.Forms.TextBox findText;
        private System.Windows.Forms.Button findStartBtn;
        private Com.EltaNex.Common.UI.UsersListControl usersListControl1;
        private System.Windows.Forms.Label infoLbl;
        private System.Windows.Forms.Label findResultLbl;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The texts are localization keys that LocalizeComponents in the
        /// constructor replaces; LAN starts checked and Internet unchecked.
        /// </summary>
        private void InitializeComponent()
        {
            this.findLbl = new System.Windows.Forms.Label();
            this.findSaveBtn = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.findCnclBtn = new System.Windows.Forms.Button();
            this.commentLbl = new System.Windows.Forms.Label();
            this.InternetCB = new System.Windows.Forms.CheckBox();
            this.LANCB = new System.Windows.Forms.CheckBox();
            this.findText = new System.Windows.Forms.TextBox();
            this.findStartBtn = new System.Windows.Forms.Button();
            this.usersListControl1 = new Com.EltaNex.Common.UI.UsersListControl();
            this.infoLbl = new System.Windows.Forms.Label();
            this.findResultLbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // findLbl
            // 
            this.findLbl.BackColor = System.Drawing.Color.Transparent;
            this.findLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.findLbl.Location = new System.Drawing.Point(9, 22);
            this.findLbl.Name = "findLbl";
            this.findLbl.Size = new System.Drawing.Size(82, 21);
            this.findLbl.TabIndex = 20;
            this.findLbl.Text = "Label.Find";
            this.findLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // findSaveBtn
            // 
            this.findSaveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.findSaveBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findSaveBtn.Location = new System.Drawing.Point(211, 298);
            this.findSaveBtn.Name = "findSaveBtn";
            this.findSaveBtn.Size = new System.Drawing.Size(216, 26);
            this.findSaveBtn.TabIndex = 27;
            this.findSaveBtn.Text = "Button.FindAddUser";
            this.findSaveBtn.UseVisualStyleBackColor = true;
            this.findSaveBtn.Click += new System.EventHandler(this.findSaveBtn_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.BackColor = System.Drawing.SystemColors.Control;
            this.progressBar.Location = new System.Drawing.Point(23, 273);
            this.progressBar.Name = "progressBar";
            this.progressBar.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.progressBar.Size = new System.Drawing.Size(405, 17);
            this.progressBar.TabIndex = 18;
            this.progressBar.TabStop = false;
            // 
            // findCnclBtn
            // 
            this.findCnclBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.findCnclBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findCnclBtn.Location = new System.Drawing.Point(23, 298);
            this.findCnclBtn.Name = "findCnclBtn";
            this.findCnclBtn.Size = new System.Drawing.Size(200, 26);
            this.findCnclBtn.TabIndex = 28;
            this.findCnclBtn.Text = "Button.FindDone";
            this.findCnclBtn.UseVisualStyleBackColor = true;
            this.findCnclBtn.Click += new System.EventHandler(this.findCnclBtn_Click);
            // 
            // commentLbl
            // 
            this.commentLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.commentLbl.BackColor = System.Drawing.Color.White;
            this.commentLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            this.commentLbl.Location = new System.Drawing.Point(11, 135);
            this.commentLbl.Name = "commentLbl";
            this.commentLbl.Size = new System.Drawing.Size(416, 32);
            this.commentLbl.TabIndex = 26;
            this.commentLbl.Text = "Label.Search.Command";
            // 
            // InternetCB
            // 
            this.InternetCB.AutoSize = true;
            this.InternetCB.BackColor = System.Drawing.Color.Transparent;
            this.InternetCB.Location = new System.Drawing.Point(100, 99);
            this.InternetCB.Name = "InternetCB";
            this.InternetCB.Size = new System.Drawing.Size(91, 17);
            this.InternetCB.TabIndex = 22;
            this.InternetCB.Text = "Label.Internet";
            this.InternetCB.UseVisualStyleBackColor = false;
            // 
            // LANCB
            // 
            this.LANCB.AutoSize = true;
            this.LANCB.BackColor = System.Drawing.Color.Transparent;
            this.LANCB.Checked = true;
            this.LANCB.CheckState = System.Windows.Forms.CheckState.Checked;
            this.LANCB.Location = new System.Drawing.Point(100, 77);
            this.LANCB.Name = "LANCB";
            this.LANCB.Size = new System.Drawing.Size(76, 17);
            this.LANCB.TabIndex = 21;
            this.LANCB.Text = "Label.LAN";
            this.LANCB.UseVisualStyleBackColor = false;
            // 
            // findText
            // 
            this.findText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.findText.Location = new System.Drawing.Point(97, 21);
            this.findText.Name = "findText";
            this.findText.Size = new System.Drawing.Size(330, 21);
            this.findText.TabIndex = 19;
            this.findText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.findText_KeyPress);
            // 
            // findStartBtn
            // 
            this.findStartBtn.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.findStartBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findStartBtn.Location = new System.Drawing.Point(305, 91);
            this.findStartBtn.Name = "findStartBtn";
            this.findStartBtn.Size = new System.Drawing.Size(122, 26);
            this.findStartBtn.TabIndex = 23;
            this.findStartBtn.Text = "Button.FindStart";
            this.findStartBtn.UseVisualStyleBackColor = true;
            this.findStartBtn.Click += new System.EventHandler(this.findStartBtn_Click);
            // 
            // usersListControl1
            // 
            this.usersListControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.usersListControl1.EnableChangesRaising = false;
            this.usersListControl1.Location = new System.Drawing.Point(23, 190);
            this.usersListControl1.Name = "usersListControl1";
            this.usersListControl1.Size = new System.Drawing.Size(404, 77);
            this.usersListControl1.TabIndex = 24;
            this.usersListControl1.ItemCheck += new System.EventHandler<Com.EltaNex.Common.UI.UserListItemCheckedArgs>(this.usersListControl1_ItemCheck);
            // 
            // infoLbl
            // 
            this.infoLbl.AutoSize = true;
            this.infoLbl.BackColor = System.Drawing.Color.Transparent;
            this.infoLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold);
            this.infoLbl.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.infoLbl.Location = new System.Drawing.Point(98, 45);
            this.infoLbl.Name = "infoLbl";
            this.infoLbl.Size = new System.Drawing.Size(95, 12);
            this.infoLbl.TabIndex = 25;
            this.infoLbl.Text = "Label.Search.Info";
            this.infoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // findResultLbl
            // 
            this.findResultLbl.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.findResultLbl.BackColor = System.Drawing.Color.Transparent;
            this.findResultLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic);
            this.findResultLbl.Location = new System.Drawing.Point(99, 169);
            this.findResultLbl.Name = "findResultLbl";
            this.findResultLbl.Size = new System.Drawing.Size(230, 18);
            this.findResultLbl.TabIndex = 29;
            this.findResultLbl.Text = "....";
            this.findResultLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FindPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.findResultLbl);
            this.Controls.Add(this.findLbl);
            this.Controls.Add(this.findSaveBtn);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.findCnclBtn);
            this.Controls.Add(this.commentLbl);
            this.Controls.Add(this.InternetCB);
            this.Controls.Add(this.LANCB);
            this.Controls.Add(this.findText);
            this.Controls.Add(this.findStartBtn);
            this.Controls.Add(this.usersListControl1);
            this.Controls.Add(this.infoLbl);
            this.Name = "FindPane";
            this.Size = new System.Drawing.Size(437, 324);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
