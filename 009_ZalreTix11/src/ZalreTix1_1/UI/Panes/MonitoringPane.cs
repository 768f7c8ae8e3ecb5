/*
 * Shows the relay connection state and the connection state of each known peer in a WinForms pane.
 * LoadPane draws the current state and then subscribes to the PeerMonitor events, and UnLoadPane
 * removes those subscriptions. Embed places the control in a form whose Load and Closing events
 * call these two methods, so the subscriptions last as long as the form. Monitor events can arrive
 * off the UI thread, so every handler runs its control updates through Invoke or BeginInvoke. Each
 * list row is a PeerMonitoringItem, which rebuilds its icon and state text from PeerMonitor
 * queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using UILogic.Panes;
using Com.EltaNex.UI;
using SEInterfaces.MsgBox.NewUI;

namespace ZalreTix1_1.UI.Panes
{
    public class MonitoringPane : UserControl, IUIEmbedable
    {
        #region Events
        public event GotoPaneHandler GotoPane;
        public event CancelEventHandler Closing;
        #endregion //Events

        #region Attributes

        /// <summary>
        /// Each value is an index into m_small_icon, and that image list is built from icon_keys in
        /// the same order: Connected=0 maps to "image.OK", Disconnected=1 to "image.Cancel", and
        /// Connecting=2 to "image.sync2". If either list is reordered without the other, every
        /// status icon will be wrong.
        /// </summary>
        private enum MonitoringIcons
        {
            Connected = 0,
            Disconnected,
            Connecting
        }

        ImageList m_small_icon = null;
        /// <summary>
        /// The order must stay in step with MonitoringIcons, because the enum values are used as
        /// indexes into the list built from these keys.
        /// </summary>
        private static readonly string[] icon_keys = new string[] { "image.OK", "image.Cancel", "image.sync2" };
        /// <summary>
        /// Guards LoadPane against subscribing twice, and tells Dispose whether the event handlers
        /// still need to be removed.
        /// </summary>
        private bool m_is_loaded = false;
        #endregion //Attributes

        #region Constructors

        public MonitoringPane()
        {
            // This call has to run first, because peerStatesLV must exist before its image list
            // can be assigned below.
            InitializeComponent();

            lock(this)
            {
                if (m_small_icon == null)
                {
                    // Builds the 16x16 icon list and gives it to the list view. Row ImageIndex
                    // values and relayStatePB images both resolve against this same list.
                    m_small_icon = ImageHelper.GetImageList(icon_keys, new Size(16, 16));
                    peerStatesLV.SmallImageList = m_small_icon;
                }
            }

            // Runs last, so that it reaches every control that InitializeComponent created.
            LocalizedString.LocalizeComponents(this);
        }

        #endregion //Constructors
        #region GUI Actions

        /// <summary>
        /// When args is null, the state and retry delay are read from PeerMonitor.RelayState, which
        /// is how LoadPane shows the current state. Otherwise the values come from the event. The
        /// work is posted with BeginInvoke when called off the UI thread, so the caller does not
        /// wait for the label to change.
        /// </summary>
        private void RefreshRelayState(RelayStateEventArgs args)
        {
            MethodInvoker del = delegate()
            {
                RelayState relayState = args == null ? PeerMonitor.RelayState.State : args.State;
                switch (relayState)
                {
                    case RelayState.Connected:
                        relayStatePB.Image = m_small_icon.Images[(int)MonitoringIcons.Connected];
                        relayLbl.Text = LocalizedString.Get("Message.Relay.ConnectedOn", PeerMonitor.RelayLocation);
                        reTryRelayBtn.Enabled = false;
                        break;
                    case RelayState.WaitForAcceptConnection:
                        relayStatePB.Image = m_small_icon.Images[(int)MonitoringIcons.Connecting];
                        relayLbl.Text = LocalizedString.Get("Message.Relay.WaitForAccept");
                        reTryRelayBtn.Enabled = false;
                        break;
                    case RelayState.ConnectionRetries:
                        {
                            relayStatePB.Image = m_small_icon.Images[(int)MonitoringIcons.Connecting];
                            // NextTime is a count of seconds. For example, 75 gives a TimeSpan of
                            // 1 min 15 s. TotalSeconds (75) is at least 60, so the "{1}min {0}s"
                            // format yields "1min 15s". A value of 45 yields "45s".
                            TimeSpan nextTimeout = new TimeSpan(0, 0, args == null ? PeerMonitor.RelayState.NextTime : args.NextTime);
                            relayLbl.Text = LocalizedString.Get("Error.TryConnectRelay", String.Format(nextTimeout.TotalSeconds < 60 ? "{0}s" : "{1}min {0}s", nextTimeout.Seconds, nextTimeout.Minutes));
                            reTryRelayBtn.Enabled = true;
                        }
                        break;
                    case RelayState.Connecting:
                        relayStatePB.Image = m_small_icon.Images[(int)MonitoringIcons.Connecting];
                        relayLbl.Text = LocalizedString.Get("Message.Relay.Connecting");
                        reTryRelayBtn.Enabled = false;
                        break;
                    case RelayState.Disconnected:
                        relayStatePB.Image = m_small_icon.Images[(int)MonitoringIcons.Disconnected];
                        relayLbl.Text = LocalizedString.Get("Message.Relay.Disconnected");
                        // The suffix is chosen in priority order. A stopped relay manager shows
                        // the communication-disabled note, then any state message is shown
                        // localized, and otherwise the time of the next retry is shown as
                        // HH:mm:ss.
                        if (!PeerMonitor.RelayManager.IsRunning)
                            relayLbl.Text += "\n(" + LocalizedString.Get("Message.CommunicationDisabled") + ")";
                        else if (PeerMonitor.RelayState.Message != null)
                            relayLbl.Text += "\n(" + LocalizedString.Get(PeerMonitor.RelayState.Message) + ")";
                        else
                            relayLbl.Text += String.Format(" ({0:HH:mm:ss})",PeerMonitor.RelayManager.NextConnectionRetry);

                        reTryRelayBtn.Enabled = true;
                        break;
                    // This case does not touch reTryRelayBtn, so the button keeps whatever enabled
                    // state the previous update left.
                    case RelayState.Error:
                        relayStatePB.Image = m_small_icon.Images[(int)MonitoringIcons.Disconnected];
                        relayLbl.Text = LocalizedString.Get("Message.Relay.Disconnected");
                        relayLbl.Text += "\n(" + LocalizedString.Get(PeerMonitor.RelayState.Message) + ")";
                        break;
                }
            };

            if (this.InvokeRequired)
                this.BeginInvoke(del);
            else
                del();
        }

        /// <summary>
        /// Clears and rebuilds the list from the peer service, creating a new PeerMonitoringItem
        /// for each known peer. It uses Invoke rather than BeginInvoke, so the caller blocks until
        /// the rebuild finishes. In pm_RelayStateChanged this means the list can be rebuilt before
        /// the relay label, which was posted asynchronously, gets updated.
        /// </summary>
        private void DisplayPeerStates()
        {
            MethodInvoker mi = delegate()
            {
                peerStatesLV.Items.Clear();
                IPeerService pS = PeerServiceSingleton.Get();
                List<IPeer> peers = pS.GetKnownPeers();
                foreach (IPeer p in peers)
                {
                    // Skips the local peer, so only other peers appear in the list.
                    if (p.Id != Com.EltaNex.Common.Global.Data.PeerId)
                        peerStatesLV.Items.Add(new PeerMonitoringItem(p));
                }
            };
            if (peerStatesLV.InvokeRequired)
                peerStatesLV.Invoke(mi);
            else
                mi();
        }
        #endregion //GUI Actions

        #region Interface
        public void HideCloseButton()
        {
            closeBtn.Visible = false;
        }

        public void LoadPane()
        {
            // Returns at once if already loaded, so repeated calls never add duplicate handlers.
            if (m_is_loaded) return;
            m_is_loaded = true;

            // Draws the current state before subscribing, so the pane is filled even if no event
            // arrives yet.
            RefreshRelayState(null);
            DisplayPeerStates();
            
            PeerMonitor.RelayStateChanged += new EventHandler<RelayStateEventArgs>(pm_RelayStateChanged);
            PeerMonitor.PeerStateChanged += new EventHandler<PeerStateEventArgs>(pm_PeerStateChanged);
            PeerMonitor.Error += new EventHandler<MonitorErrorArgs>(pm_Error);
            // The monitor's Error event and the relay manager's ConnectionError event share
            // pm_Error, so both write their message into relayLbl.
            PeerMonitor.RelayManager.ConnectionError += new EventHandler<MonitorErrorArgs>(pm_Error);
        }

        public void UnLoadPane()
        {
            m_is_loaded = false;

            // Removing a newly created delegate works because delegate equality compares the
            // target object and the method, not the instance.
            PeerMonitor.RelayStateChanged -= new EventHandler<RelayStateEventArgs>(pm_RelayStateChanged);
            PeerMonitor.PeerStateChanged -= new EventHandler<PeerStateEventArgs>(pm_PeerStateChanged);
            PeerMonitor.Error -= new EventHandler<MonitorErrorArgs>(pm_Error);
            PeerMonitor.RelayManager.ConnectionError -= new EventHandler<MonitorErrorArgs>(pm_Error);

        }
        #endregion //Interface

        #region Events Catching

        private void reTryRelayBtn_Click(object sender, EventArgs e)
        {
            // Asks the relay manager to reconnect, then rebuilds the peer list at once without
            // waiting for the relay state to change.
            PeerMonitor.RelayManager.ForceReconnect();
            DisplayPeerStates();
        }

        private void refreshBtn_Click(object sender, EventArgs e)
        {
            // Asks the virtual space service to refresh peer connection states. It then raises
            // GotoPane with PageTab.None for both arguments, if anyone is subscribed, and redraws
            // the list.
            IVirtualSpaceService vSS = VirtualSpaceServiceSingleton.Get();
            vSS.RefreshPeersConnectionState();

            if (GotoPane != null)
                GotoPane(PageTab.None, PageTab.None);

            DisplayPeerStates();
        }

        private void pm_RelayStateChanged(object sender, RelayStateEventArgs e)
        {
            RefreshRelayState(e);
            DisplayPeerStates();
        }

        void pm_Error(object sender, MonitorErrorArgs e)
        {
            // Replaces the relay text with the raw error message. That message stays until the
            // next relay state event redraws the label.
            if (relayLbl.InvokeRequired)
                relayLbl.Invoke((MethodInvoker)delegate { relayLbl.Text = e.Message; });
            else
                relayLbl.Text = e.Message;
        }

        void pm_PeerStateChanged(object sender, PeerStateEventArgs ev)
        {
            // When called off the UI thread, the handler posts itself back to the UI thread and
            // returns, so the loop below only ever runs on the UI thread.
            if (peerStatesLV.InvokeRequired)
            {
                peerStatesLV.BeginInvoke((MethodInvoker)delegate() { pm_PeerStateChanged(sender, ev); });
                return;
            }
            // Refreshes only the rows whose peer id matches the event. An event for a peer not in
            // the list changes nothing and adds no row.
            foreach (ListViewItem item in peerStatesLV.Items)
            {
                PeerMonitoringItem p_item = item as PeerMonitoringItem;
                if (p_item != null && p_item.Peer.Id == ev.PeerId)
                    p_item.Refresh();
            }
        }

        private void btnBuy_Click(object sender, EventArgs e)
        {

            // The Uri constructor throws on text it cannot parse, and that exception is shown in
            // an error box. A parsed but not well-formed address is silently skipped.
            try
            {
                Uri uri = new Uri(LocalizedString.Get("URL_BUY"));
                if (uri.IsWellFormedOriginalString())
                {
                    Process.Start(uri.OriginalString);
                }
            }
            catch (Exception ex)
            {
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(Handle, ex.Message);
            }

            // The parent form is closed in every case, even after an error was shown.
            if (ParentForm != null)
                ParentForm.Close();
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            if (ParentForm != null)
                ParentForm.Close();
        }

        private void relayLbl_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shared click handler for pictBuyIt and pictMoreInfo. The sender decides which page
        /// opens. The saved cursor is put back in finally, so an exception does not leave the wait
        /// cursor showing.
        /// </summary>
        private void pictBuyIt_Click(object sender, EventArgs e)
        {
            Cursor cur = Cursor;
            try
            {
                Cursor = Cursors.WaitCursor;
                if (sender == pictBuyIt)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.BUY);
                else if (sender == pictMoreInfo)
                    WebSiteNavigator.OpenPage(WebSiteNavigator.Page.MORE_INFO);

            }
            catch (Exception ex)
            {
                SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(Handle, ex.Message);
            }
            finally
            {
                Cursor = cur;
            }
        }

        /// <summary>
        /// Shared hover handler for the picture boxes. It shows a hand cursor and a border as
        /// feedback that the picture can be clicked.
        /// </summary>
        private void pict_hover(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;

            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                pb.BorderStyle = BorderStyle.FixedSingle;
            }
        }

        /// <summary>
        /// Undoes pict_hover: restores the arrow cursor and removes the border.
        /// </summary>
        private void pict_leave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                pb.BorderStyle = BorderStyle.None;
            }
        }
        #endregion //Events Catching

        #region UI Implementation of IEmbedable

        public Form Embed()
        {
            // UIManager builds the hosting form around this control, using the localization key
            // for the title and a fixed client size.
            Form f = UIManager.EmbedUserControl2(this, "Title.MonitoringPane", new Size(501, 349));

            f.BackColor = Color.White;
            f.MaximizeBox = f.MaximizeBox = false;
            // Tying LoadPane to the form's Load event and UnLoadPane to its Closing event gives
            // the monitor subscriptions the same lifetime as the visible window.
            f.Load += new EventHandler(f_Load);
            f.Closing += new CancelEventHandler(f_Closing);

            return f;
        }

        void f_Closing(object sender, CancelEventArgs e)
        {
            UnLoadPane();
        }

        void f_Load(object sender, EventArgs e)
        {
            LoadPane();
        }

        #endregion //UI Implementation of IEmbedable

        #region PeerMonitoringItem
        /// <summary>
        /// A list row that remembers its peer so pm_PeerStateChanged can find it by id. Column 0
        /// shows the peer and SubItems[1] shows the state.
        /// </summary>
        private class PeerMonitoringItem : ListViewItem
        {
            private readonly IPeer m_peer;

            public PeerMonitoringItem(IPeer p)
            {
                if (p == null)
                    throw new ArgumentNullException();

                m_peer = p;
                Text = m_peer.ToString();
                // Adds the state column up front, so SubItems[1] exists before FillItem writes to
                // it.
                SubItems.Add("");

                FillItem();
            }

            public IPeer Peer
            {
                get { return m_peer; }
            }

            public void Refresh()
            {
                FillItem();
            }
            /// <summary>
            /// The branches are checked in order: local network, then Internet, then relay only,
            /// then not connected. Each branch sets its own icon. For example, a peer connected on
            /// the local network that is both directly connected and relayable gets "LAN ( " +
            /// DirectlyConnected + " + " + Relay + " )". A peer that is only relayable gets "LAN (
            /// + Relay )".
            /// </summary>
            private void FillItem()
            {
                bool peerIsConnected = PeerMonitor.IsConnected(m_peer.Id);

                ImageIndex = (peerIsConnected || PeerMonitor.IsPeerRelayable(m_peer.Id)) ? (int)MonitoringIcons.Connected : (int)MonitoringIcons.Disconnected;
                Text = m_peer.ToString();

                if (peerIsConnected && PeerMonitor.IsConnected(m_peer.Id, NetworkType.Local))
                {
                    SubItems[1].Text = LocalizedString.Get("LAN");
                    string add = string.Empty;
                    if (PeerMonitor.IsPeerDirectlyConnected(m_peer.Id))
                        add = " ( " + LocalizedString.Get("Info.DirectlyConnected");
                    if (PeerMonitor.IsPeerRelayable(m_peer.Id))
                    {
                        if (add == string.Empty)
                            add = " (";
                        add = add + " + " + LocalizedString.Get("Relay");
                    }
                    if (add != string.Empty)
                        add += " )";
                    SubItems[1].Text += add;
                    ImageIndex = (int)MonitoringIcons.Connected;
                }
                else if (peerIsConnected && PeerMonitor.IsConnected(m_peer.Id, NetworkType.External))
                {
                    SubItems[1].Text = LocalizedString.Get("Internet");
                    string add = string.Empty;
                    if (PeerMonitor.IsPeerDirectlyConnected(m_peer.Id))
                        add = " ( " + LocalizedString.Get("Info.DirectlyConnected");
                    if (PeerMonitor.IsPeerRelayable(m_peer.Id))
                    {
                        if (add == string.Empty)
                            add = " (";
                        add = add + " + " + LocalizedString.Get("Relay");
                    }
                    if (add != string.Empty)
                        add += " )";
                    SubItems[1].Text += add;
                    ImageIndex = (int)MonitoringIcons.Connected;
                }
                else if (peerIsConnected && PeerMonitor.IsPeerRelayable(m_peer.Id))
                {
                    if (PeerMonitor.IsPeerDirectlyConnected(m_peer.Id))
                        SubItems[1].Text = LocalizedString.Get("Info.DirectlyConnected") + " ( + " + LocalizedString.Get("Relay") + " )";
                    else
                        SubItems[1].Text = LocalizedString.Get("Relay");
                    ImageIndex = (int)MonitoringIcons.Connected;
                }
                else
                {
                    SubItems[1].Text = LocalizedString.Get("Message.NotConnected");
                    ImageIndex = (int)MonitoringIcons.Disconnected;
                }
                
            }
        }
        #endregion //PeerMonitoringItem

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Removes the monitor subscriptions if the pane is still loaded, so the monitor's events
        /// stop calling into a disposed control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_is_loaded)
                UnLoadPane();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control layout. pictImg has the same position and size as peerStatesLV but
        /// starts hidden, as do both clickable pictures. Both pictures use pictBuyIt_Click and the
        /// shared hover and leave handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.monitorPane = new System.Windows.Forms.Panel();
            this.closeBtn = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.pictBuyIt = new System.Windows.Forms.PictureBox();
            this.pictMoreInfo = new System.Windows.Forms.PictureBox();
            this.refreshBtn = new System.Windows.Forms.Button();
            this.peerStatesLV = new System.Windows.Forms.ListView();
            this.peer = new System.Windows.Forms.ColumnHeader();
            this.peerState = new System.Windows.Forms.ColumnHeader();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.relayStatePB = new System.Windows.Forms.PictureBox();
            this.reTryRelayBtn = new System.Windows.Forms.Button();
            this.relayLbl = new System.Windows.Forms.Label();
            this.pictImg = new System.Windows.Forms.PictureBox();
            this.monitorPane.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.relayStatePB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictImg)).BeginInit();
            this.SuspendLayout();
            // 
            // monitorPane
            // 
            this.monitorPane.BackColor = System.Drawing.Color.White;
            this.monitorPane.Controls.Add(this.closeBtn);
            this.monitorPane.Controls.Add(this.groupBox2);
            this.monitorPane.Controls.Add(this.groupBox1);
            this.monitorPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.monitorPane.Location = new System.Drawing.Point(0, 0);
            this.monitorPane.Name = "monitorPane";
            this.monitorPane.Size = new System.Drawing.Size(500, 355);
            this.monitorPane.TabIndex = 0;
            // 
            // closeBtn
            // 
            this.closeBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeBtn.BackColor = System.Drawing.SystemColors.Control;
            this.closeBtn.Location = new System.Drawing.Point(365, 326);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(120, 23);
            this.closeBtn.TabIndex = 9;
            this.closeBtn.Text = "Button.Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.pictBuyIt);
            this.groupBox2.Controls.Add(this.pictMoreInfo);
            this.groupBox2.Controls.Add(this.refreshBtn);
            this.groupBox2.Controls.Add(this.peerStatesLV);
            this.groupBox2.Controls.Add(this.pictImg);
            this.groupBox2.Location = new System.Drawing.Point(6, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(485, 240);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Label.Peers.State";
            // 
            // pictBuyIt
            // 
            this.pictBuyIt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictBuyIt.BackColor = System.Drawing.Color.Gray;
            this.pictBuyIt.Location = new System.Drawing.Point(162, 212);
            this.pictBuyIt.Name = "pictBuyIt";
            this.pictBuyIt.Size = new System.Drawing.Size(106, 25);
            this.pictBuyIt.TabIndex = 14;
            this.pictBuyIt.TabStop = false;
            this.pictBuyIt.Visible = false;
            this.pictBuyIt.MouseLeave += new System.EventHandler(this.pict_leave);
            this.pictBuyIt.Click += new System.EventHandler(this.pictBuyIt_Click);
            this.pictBuyIt.MouseHover += new System.EventHandler(this.pict_hover);
            // 
            // pictMoreInfo
            // 
            this.pictMoreInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictMoreInfo.BackColor = System.Drawing.Color.Gray;
            this.pictMoreInfo.Location = new System.Drawing.Point(294, 212);
            this.pictMoreInfo.Name = "pictMoreInfo";
            this.pictMoreInfo.Size = new System.Drawing.Size(183, 25);
            this.pictMoreInfo.TabIndex = 13;
            this.pictMoreInfo.TabStop = false;
            this.pictMoreInfo.Visible = false;
            this.pictMoreInfo.MouseLeave += new System.EventHandler(this.pict_leave);
            this.pictMoreInfo.Click += new System.EventHandler(this.pictBuyIt_Click);
            this.pictMoreInfo.MouseHover += new System.EventHandler(this.pict_hover);
            // 
            // refreshBtn
            // 
            this.refreshBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshBtn.BackColor = System.Drawing.SystemColors.Control;
            this.refreshBtn.Location = new System.Drawing.Point(359, 213);
            this.refreshBtn.Name = "refreshBtn";
            this.refreshBtn.Size = new System.Drawing.Size(120, 23);
            this.refreshBtn.TabIndex = 8;
            this.refreshBtn.Text = "Button.Refresh";
            this.refreshBtn.UseVisualStyleBackColor = true;
            this.refreshBtn.Click += new System.EventHandler(this.refreshBtn_Click);
            // 
            // peerStatesLV
            // 
            this.peerStatesLV.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.peerStatesLV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.peer,
            this.peerState});
            this.peerStatesLV.Location = new System.Drawing.Point(9, 19);
            this.peerStatesLV.Name = "peerStatesLV";
            this.peerStatesLV.Size = new System.Drawing.Size(470, 190);
            this.peerStatesLV.TabIndex = 6;
            this.peerStatesLV.UseCompatibleStateImageBehavior = false;
            this.peerStatesLV.View = System.Windows.Forms.View.Details;
            // 
            // peer
            // 
            this.peer.Text = "Column.Peer.Name";
            this.peer.Width = 177;
            // 
            // peerState
            // 
            this.peerState.Text = "Column.Peer.State";
            this.peerState.Width = 275;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.relayStatePB);
            this.groupBox1.Controls.Add(this.reTryRelayBtn);
            this.groupBox1.Controls.Add(this.relayLbl);
            this.groupBox1.Location = new System.Drawing.Point(6, 249);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(485, 71);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Label.Relay.State";
            // 
            // relayStatePB
            // 
            this.relayStatePB.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.relayStatePB.Location = new System.Drawing.Point(6, 18);
            this.relayStatePB.Name = "relayStatePB";
            this.relayStatePB.Size = new System.Drawing.Size(20, 20);
            this.relayStatePB.TabIndex = 2;
            this.relayStatePB.TabStop = false;
            // 
            // reTryRelayBtn
            // 
            this.reTryRelayBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.reTryRelayBtn.BackColor = System.Drawing.SystemColors.Control;
            this.reTryRelayBtn.Location = new System.Drawing.Point(359, 28);
            this.reTryRelayBtn.Name = "reTryRelayBtn";
            this.reTryRelayBtn.Size = new System.Drawing.Size(120, 23);
            this.reTryRelayBtn.TabIndex = 7;
            this.reTryRelayBtn.Text = "Button.Relay.Reconnect";
            this.reTryRelayBtn.UseVisualStyleBackColor = true;
            this.reTryRelayBtn.Click += new System.EventHandler(this.reTryRelayBtn_Click);
            // 
            // relayLbl
            // 
            this.relayLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.relayLbl.BackColor = System.Drawing.Color.White;
            this.relayLbl.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.relayLbl.Location = new System.Drawing.Point(26, 20);
            this.relayLbl.Name = "relayLbl";
            this.relayLbl.Size = new System.Drawing.Size(327, 45);
            this.relayLbl.TabIndex = 1;
            this.relayLbl.Text = "Label.Relay";
            this.relayLbl.TextChanged += new System.EventHandler(this.relayLbl_TextChanged);
            // 
            // pictImg
            // 
            this.pictImg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pictImg.BackColor = System.Drawing.Color.Silver;
            this.pictImg.Location = new System.Drawing.Point(9, 19);
            this.pictImg.Name = "pictImg";
            this.pictImg.Size = new System.Drawing.Size(470, 190);
            this.pictImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictImg.TabIndex = 10;
            this.pictImg.TabStop = false;
            this.pictImg.Visible = false;
            // 
            // MonitoringPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.monitorPane);
            this.Name = "MonitoringPane";
            this.Size = new System.Drawing.Size(500, 355);
            this.monitorPane.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictBuyIt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictMoreInfo)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.relayStatePB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictImg)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel monitorPane;
        private System.Windows.Forms.Button closeBtn;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Rows are PeerMonitoringItem instances, and the constructor sets its SmallImageList to
        /// m_small_icon.
        /// </summary>
        private System.Windows.Forms.ListView peerStatesLV;
        private System.Windows.Forms.ColumnHeader peer;
        private System.Windows.Forms.ColumnHeader peerState;
        private System.Windows.Forms.Button refreshBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label relayLbl;
        private System.Windows.Forms.PictureBox relayStatePB;
        private System.Windows.Forms.Button reTryRelayBtn;
        private System.Windows.Forms.PictureBox pictMoreInfo;
        private System.Windows.Forms.PictureBox pictBuyIt;
        private System.Windows.Forms.PictureBox pictImg;

        #endregion

    }
}
