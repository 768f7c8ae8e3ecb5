/*
 * A chat window that shows a conversation history, sends typed messages through a subscriber event
 * and, for invitation-style conferences, offers accept and refuse buttons. Typed text goes from
 * the input box to the Send handler, which echoes it into the history and raises
 * SendMessageHandler with the conference id and guest list. Incoming text arrives through
 * AddMessage, which moves itself onto the UI thread before appending. The accept and refuse
 * buttons stay hidden until a handler subscribes to AcceptedHandler or RefusedHandler on a
 * non-Normal conference. Closing the form writes the history to an RTF file under the save path.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using CustomUIControls;
using SEInterfaces;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.UI;
using Com.EltaNex.UI;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Applications
{
    public class Conference : FlashForm
    {
        #region Delegate

        #region SendMessage
        /// <summary>
        /// Subscribers receive the conference id, the guest list (peers and groups mixed) and the
        /// message text; it is raised from sendBtn_Click.
        /// </summary>
        public delegate void SendMessage(Guid cid, IList _to, string _msg);
        private event SendMessage sendMessageHandler;
        /// <summary>
        /// Both accessors run Assert.IsValid on the delegate before combining or removing it.
        /// </summary>
        public event SendMessage SendMessageHandler
        {
            add
            {
                Assert.IsValid(value);

                sendMessageHandler += value;
            }

            remove
            {
                Assert.IsValid(value);

                sendMessageHandler -= value;
            }
        }
        #endregion

        #region Accepted
        public delegate void Accepted(ConferenceType ct, Guid confId, IPeer acp, IPeer _newPeer, IGroup _grp);
        private event Accepted acceptedHandler;
        public event Accepted AcceptedHandler
        {
            add
            {
                Assert.IsValid(value);

                acceptedHandler += value;

                // The constructor hides this button, so it only shows when a handler is added
                // after construction; removing the handler does not hide it again.
                if (this.Type != ConferenceType.Normal)
                    this.acceptBtn.Visible = true;
            }

            remove
            {
                Assert.IsValid(value);

                acceptedHandler -= value;
            }
        }
        #endregion

        #region Refused
        public delegate void Refused(Conference c, IPeer acp, IPeer _newPeer, IGroup _grp);
        private event Refused refusedHandler;
        public event Refused RefusedHandler
        {
            add
            {
                Assert.IsValid(value);

                refusedHandler += value;

                // As with AcceptedHandler, subscribing is what reveals the refuse button, and only
                // for non-Normal conferences.
                if (this.Type != ConferenceType.Normal)
                    this.refuseBtn.Visible = true;
            }

            remove
            {
                Assert.IsValid(value);

                refusedHandler -= value;
            }
        }
        #endregion

        #endregion

        #region Attribute
        /// <summary>
        /// Passed to every handler and used in the saved file name; it can be replaced through Id
        /// after construction.
        /// </summary>
        private Guid m_id;
        private readonly IPeer m_current_peer = null;
        private readonly IGroup m_current_group;
        /// <summary>
        /// Holds IPeer and IGroup entries; AddGuest locks on it while adding.
        /// </summary>
        private readonly IList m_guests = null;
        private readonly string m_save_path = null;
        /// <summary>
        /// In a non-Normal conference whose single guest is a group, the first incoming message is
        /// shown as a green notice and this flag is then cleared.
        /// </summary>
        private bool m_is_first_msg = true;
        private readonly RtfColor m_my_color;
        private readonly RtfColor m_other_color;
        private readonly RtfColor m_action_color;
        /// <summary>
        /// Passed as the new-peer argument to the accept and refuse handlers.
        /// </summary>
        private readonly IPeer m_action_initiator = null;
        private readonly Font m_prompt_font = null;
        private readonly Font m_text_font = null;
        private readonly ConferenceType m_type = ConferenceType.Normal;
        #endregion

        #region Form Designer Work

        private TextBox myDiag;
        private Button sendBtn;
        private ExRichTextBox diagHistory;

        private System.ComponentModel.Container components = null;
        private Button acceptBtn;
        private Button refuseBtn;
        private Panel panelTop;
        private Panel panelBot;
        /// <summary>
        /// Set only by DisableButtons and exposed through ButtonsDisabled.
        /// </summary>
        private bool buttonsDisabled = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The texts set here act as keys; the constructor passes the form to
        /// LocalizedString.LocalizeComponents after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.myDiag = new System.Windows.Forms.TextBox();
            this.panelTop = new System.Windows.Forms.Panel();
            this.diagHistory = new CustomUIControls.ExRichTextBox();
            this.sendBtn = new System.Windows.Forms.Button();
            this.acceptBtn = new System.Windows.Forms.Button();
            this.refuseBtn = new System.Windows.Forms.Button();
            this.panelBot = new System.Windows.Forms.Panel();
            this.panelTop.SuspendLayout();
            this.panelBot.SuspendLayout();
            this.SuspendLayout();
            // 
            // myDiag
            // 
            this.myDiag.AcceptsReturn = true;
            this.myDiag.AcceptsTab = true;
            this.myDiag.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.myDiag.Location = new System.Drawing.Point(8, 144);
            this.myDiag.MaxLength = 255;
            this.myDiag.Multiline = true;
            this.myDiag.Name = "myDiag";
            this.myDiag.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.myDiag.Size = new System.Drawing.Size(320, 40);
            this.myDiag.TabIndex = 0;
            this.myDiag.KeyUp += new System.Windows.Forms.KeyEventHandler(this.Conference_KeyUp);
            // 
            // panelTop
            // 
            this.panelTop.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelTop.Controls.Add(this.diagHistory);
            this.panelTop.Controls.Add(this.myDiag);
            this.panelTop.Controls.Add(this.sendBtn);
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(400, 192);
            this.panelTop.TabIndex = 2;
            // 
            // diagHistory
            // 
            this.diagHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.diagHistory.HiglightColor = CustomUIControls.RtfColor.White;
            this.diagHistory.Location = new System.Drawing.Point(8, 8);
            this.diagHistory.Name = "diagHistory";
            this.diagHistory.ReadOnly = true;
            this.diagHistory.Size = new System.Drawing.Size(384, 128);
            this.diagHistory.TabIndex = 4;
            this.diagHistory.TabStop = false;
            this.diagHistory.Text = "";
            this.diagHistory.TextColor = CustomUIControls.RtfColor.Black;
            // 
            // sendBtn
            // 
            this.sendBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sendBtn.Location = new System.Drawing.Point(336, 152);
            this.sendBtn.Name = "sendBtn";
            this.sendBtn.Size = new System.Drawing.Size(56, 24);
            this.sendBtn.TabIndex = 1;
            this.sendBtn.Text = "Button.Send";
            this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
            // 
            // acceptBtn
            // 
            this.acceptBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.acceptBtn.Location = new System.Drawing.Point(56, 8);
            this.acceptBtn.Name = "acceptBtn";
            this.acceptBtn.Size = new System.Drawing.Size(128, 23);
            this.acceptBtn.TabIndex = 2;
            this.acceptBtn.Text = "Button.Accept";
            this.acceptBtn.Click += new System.EventHandler(this.acceptBtn_Click);
            // 
            // refuseBtn
            // 
            this.refuseBtn.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.refuseBtn.Location = new System.Drawing.Point(212, 8);
            this.refuseBtn.Name = "refuseBtn";
            this.refuseBtn.Size = new System.Drawing.Size(124, 23);
            this.refuseBtn.TabIndex = 3;
            this.refuseBtn.Text = "Button.Refuse";
            this.refuseBtn.Click += new System.EventHandler(this.refuseBtn_Click);
            // 
            // panelBot
            // 
            this.panelBot.Controls.Add(this.acceptBtn);
            this.panelBot.Controls.Add(this.refuseBtn);
            this.panelBot.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBot.Location = new System.Drawing.Point(0, 190);
            this.panelBot.Name = "panelBot";
            this.panelBot.Size = new System.Drawing.Size(400, 40);
            this.panelBot.TabIndex = 4;
            // 
            // Conference
            // 
            this.AcceptButton = this.acceptBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(400, 230);
            this.Controls.Add(this.panelBot);
            this.Controls.Add(this.panelTop);
            this.Name = "Conference";
            this.Text = "Title.RegisterRequest";
            this.Closed += new System.EventHandler(this.Conference_Closed);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.panelBot.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region UI
        /// <summary>
        /// Enter without Alt sends the message, and Alt+Enter inserts a line break. Because the box
        /// accepts Return, the newline is already in the text by KeyUp, so TrimEnd turns "hi\r\n"
        /// into "hi" before sending.
        /// </summary>
        private void Conference_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Alt && e.KeyCode == Keys.Return)
            {
                this.myDiag.Text = this.myDiag.Text.TrimEnd();
                this.sendBtn_Click(this, e);
                e.Handled = true;
                // This clears the box even when sendBtn_Click rejected the text and left it in
                // place.
                this.myDiag.Text = "";
            }

            if (e.Alt && e.KeyCode == Keys.Return)
            {
                this.myDiag.AppendText("\r\n");
                e.Handled = true;
            }

            // Focus goes back to the input after every key release, not just Enter.
            this.myDiag.Focus();
            this.myDiag.Select();
        }

        /// <summary>
        /// Text that fails StringUtilities.IsValid shows an error and nothing is sent. Valid text
        /// is echoed in the local colour under the current peer's name before handlers run. Handler
        /// exceptions appear in an error box, and focus returns to the input in every case.
        /// </summary>
        private void sendBtn_Click(object sender, EventArgs e)
        {
            try
            {
                if (!StringUtilities.IsValid(this.myDiag.Text))
                {
                    MessageBoxHelper.Get().ShowError("invalid_message");
                    return;
                }

                // The lock on the history control is shared with AddMessage so a local echo and an
                // incoming message are not interleaved.
                lock (diagHistory)
                {
                    this.diagHistory.AppendTextAsRtf(this.m_current_peer.Name + " > ", m_prompt_font, m_my_color);
                    this.diagHistory.AppendTextAsRtf(myDiag.Text + "\r\n", m_text_font, m_my_color);
                    this.diagHistory.ScrollToEnd();

                    this.sendMessageHandler(this.m_id, this.m_guests, this.myDiag.Text);
                    myDiag.Text = "";
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
            finally
            {
                myDiag.Focus();
                myDiag.Select();
            }
        }

        private void acceptBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // Requires a non-Normal conference whose only guest is a group; that group is what
                // the handler receives.
                Assert.True(this.m_type != ConferenceType.Normal && this.m_guests.Count == 1 && this.m_guests[0] is IGroup);

                this.acceptedHandler(this.Type, this.Id, this.m_current_peer, this.m_action_initiator, (IGroup)this.m_guests[0]);
                // Both buttons are disabled once the handler has returned and before the form
                // closes.
                acceptBtn.Enabled = false;
                refuseBtn.Enabled = false;

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void refuseBtn_Click(object sender, EventArgs e)
        {
            try
            {
                Assert.True(this.m_type != ConferenceType.Normal && this.m_guests.Count == 1 && this.m_guests[0] is IGroup);

                // The refusal notice appears only when DialogBox.ShouldAsk allows it for this
                // message key.
                if (UILogic.Forms.DialogBox.ShouldAsk("Message.User.JoinRefused"))
                    UILogic.Forms.DialogBox.ShowDialog(this, "AskFor.CheckInConfirm", LocalizedString.Get("Message.User.JoinRefused"), MessageBoxButtons.OK);

                this.refusedHandler(this, this.m_current_peer, this.m_action_initiator, (IGroup)this.m_guests[0]);
                acceptBtn.Enabled = false;
                refuseBtn.Enabled = false;

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }

        private void Conference_Closed(object sender, EventArgs e)
        {
            try
            {
                // For example, an id of g gives a file named "conf_g.rtf" in the save path. A
                // failed save is shown as an error rather than rethrown.
                this.diagHistory.SaveTextFile(Path.Combine(this.m_save_path, string.Format("conf_{0}.rtf", this.m_id)));
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a Normal conference with no group and no action initiator.
        /// </summary>
        public Conference(IPeer _p, Guid _ID, string _savePath)
            : this(_p, null, _ID, ConferenceType.Normal, null, _savePath)
        {
        }

        /// <summary>
        /// Normal conferences get an enabled input box and Send button. Other types are read-only
        /// windows that are answered only through the accept and refuse buttons.
        /// </summary>
        public Conference(IPeer _p, IGroup _g, Guid _ID, ConferenceType _type, IPeer _ai, string _savePath)
        {
            Assert.IsValid(_p);
            Assert.IsValid(_savePath);

            InitializeComponent();

            m_id = _ID;
            m_current_peer = _p;
            m_current_group = _g;
            m_action_initiator = _ai;
            m_guests = CollectionsFactory.CreateArrayList();
            m_save_path = _savePath;

            m_type = _type;

            m_prompt_font = new Font("Verdana", 10, FontStyle.Bold);
            m_text_font = new Font("Verdana", 10, FontStyle.Regular);
            m_my_color = RtfColor.Black;
            m_other_color = RtfColor.Blue;
            m_action_color = RtfColor.Green;

            LocalizedString.LocalizeComponents(this);

            // Both buttons start hidden; subscribing a handler reveals them.
            this.acceptBtn.Visible = false;
            ImageHelper.SetImageToButton(acceptBtn, ZalteVanImageIndex.Accept, ContentAlignment.MiddleLeft);
            this.refuseBtn.Visible = false;
            ImageHelper.SetImageToButton(refuseBtn, ZalteVanImageIndex.Cancel, ContentAlignment.MiddleLeft);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");

            myDiag.Enabled = (_type == ConferenceType.Normal);
            sendBtn.Enabled = (_type == ConferenceType.Normal);
        }

        /// <summary>
        /// Each window built this way gets a new Guid as its conference id.
        /// </summary>
        public Conference(IPeer _p, string _path)
            : this(_p, System.Guid.NewGuid(), _path)
        {
        }
        #endregion

        #region Member Methods

        public void AddGuest(IPeer _p)
        {
            Assert.IsValid(_p);
            // The current peer cannot be added as its own guest.
            Assert.True(_p != this.m_current_peer);

            lock (this.m_guests)
                this.m_guests.Add(_p);
        }

        public void AddGuest(IGroup _g)
        {
            Assert.IsValid(_g);

            lock (this.m_guests)
                this.m_guests.Add(_g);
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-posts itself through BeginInvoke
        /// and returns at once, so the text appears asynchronously. Invalid messages are dropped
        /// before that marshalling step.
        /// </summary>
        public void AddMessage(object _from, string _msg)
        {
            Assert.IsValid(_from);
            Assert.True(_from is IPeer || _from is IGroup);

            if (!StringUtilities.IsValid(_msg))
                return;

            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                    new MethodInvoker(
                        delegate { this.AddMessage(_from, _msg); }
                    )
                );
                return;    // We are done for this run.
            }

            // This stays as the name only if neither type check below matches.
            string name = "<unknown>";
            try
            {
                if (_from is IPeer)
                    name = ((IPeer)_from).Name;
                else if (_from is IGroup)
                    name = ((IGroup)_from).Name;

                lock (this.diagHistory)
                {
                    // The first message of a single-group invitation is shown as a green notice
                    // without a sender prefix, with a blank line above and below. Every later
                    // message uses the normal "name > text" form in blue.
                    if (this.m_type != ConferenceType.Normal && this.m_guests.Count == 1 && this.m_guests[0] is IGroup && this.m_is_first_msg)
                    {
                        this.diagHistory.AppendTextAsRtf("\r\n" + _msg + "\r\n\r\n", this.m_prompt_font, this.m_action_color);
                        this.m_is_first_msg = false;
                    }
                    else
                    {
                        this.diagHistory.AppendTextAsRtf(name, m_prompt_font, m_other_color);
                        this.diagHistory.AppendTextAsRtf(" > ", m_prompt_font, m_other_color);
                        this.diagHistory.AppendTextAsRtf(_msg + "\r\n", m_text_font, m_other_color);
                        this.diagHistory.ScrollToCaret();
                    }
                }
            }
            finally
            {
                myDiag.Focus();
                myDiag.Select();
            }
        }

        public bool ButtonsDisabled { get { return this.buttonsDisabled; } }
        /// <summary>
        /// Invoke is synchronous, so the flag and the disabled buttons are in place by the time
        /// this returns from any thread. The buttons stay visible.
        /// </summary>
        public void DisableButtons()
        {
            // ensure runs in UI thread
            MethodInvoker m = () =>
            {
                this.buttonsDisabled = true;
                this.acceptBtn.Enabled = false;
                this.refuseBtn.Enabled = false;
            };

            if (this.InvokeRequired)
                this.Invoke(m);
            else
                m();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Changing the id also changes the saved file name and the id passed to later handlers.
        /// </summary>
        public Guid Id
        {
            set { m_id = value; }
            get { return m_id; }
        }

        public ConferenceType Type { get { return m_type; } }

        public IGroup CurrentGroup { get { return m_current_group; } }

        public IPeer ActionInitiator { get { return m_action_initiator; } }

        public IPeer CurrentPeer { get { return m_current_peer; } }
        #endregion
    }
}
