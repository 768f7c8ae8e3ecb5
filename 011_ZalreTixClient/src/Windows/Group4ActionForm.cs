/*
 * A small chat window for one group request, where the local peer can exchange text lines and, for
 * a join or leave request, accept or refuse it. The constructor picks the mode from the request
 * type: with XAJT_NA the accept and refuse buttons are hidden and typing is allowed; with any
 * other type the buttons show and typing is disabled. Callers fill the guest list through
 * AddGuest. Accept and refuse both require exactly one XGroup guest, call the group service and
 * then close the window. Incoming lines arrive through AddMessage, which moves onto the UI thread
 * before writing to the history box.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using Com.EltaNex.UI;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using CustomUIControls;

using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.PM;

using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;

namespace ZalreTix.Client.Windows
{
	/// <summary>
	/// Window state is fixed at construction except for the id, the guest list, the first-message
	/// flag and the disabled-buttons flag.
	/// </summary>
	public class Group4ActionForm : ZalreTix.Client.Windows.FlashableWindow
	{
		private System.Windows.Forms.Panel panelBot;
		private System.Windows.Forms.Button acceptBtn;
		private System.Windows.Forms.Button refuseBtn;
		private System.Windows.Forms.TextBox myDiag;
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Button sendBtn;
		private CustomUIControls.ExRichTextBox diagHistory;
		private System.ComponentModel.IContainer components = null;

        private readonly System.Drawing.Font m_prompt_font = null;
        private readonly System.Drawing.Font m_text_font = null;
        private readonly RtfColor m_my_color;
        private readonly RtfColor m_other_color;
        private readonly RtfColor m_action_color;
        private readonly XPeer m_current_peer = null;
        private readonly XPeer m_action_initiator = null;
        /// <summary>
        /// Sent to the group service as the conversation id in every accept or refuse call; the
        /// setter lets callers replace it after construction.
        /// </summary>
        private Guid m_id;
        private readonly XGroup m_current_group;
        /// <summary>
        /// Holds XPeer and XGroup entries added by AddGuest, locked on each add. Accept and refuse
        /// read element 0 as the target group.
        /// </summary>
        private readonly IList m_guests = null;
        private readonly XAskJoinType m_type = XAskJoinType.XAJT_NA;
        /// <summary>
        /// In request mode the first incoming message is drawn as the request text rather than as a
        /// chat line; this flag is cleared after that message.
        /// </summary>
        private bool m_is_first_msg = true;

        public Guid Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public XPeer ActionInitiator
        {
            get
            {
                return m_action_initiator;
            }
        }

        public XGroup CurrentGroup
        {
            get
            {
                return m_current_group;
            }
        }

        public XAskJoinType Type
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Plain chat mode: type XAJT_NA with no group and no initiator, so the accept and refuse
        /// buttons are hidden.
        /// </summary>
        public Group4ActionForm(XPeer peer, Guid id) : this(peer, null, id, XAskJoinType.XAJT_NA, null)
        {
        }

        /// <summary>
        /// Starts a new conversation with a freshly generated id.
        /// </summary>
        public Group4ActionForm(XPeer peer) : this(peer, Guid.NewGuid())
        {
        }

        /// <summary>
        /// Here peer is the local user, ai is the peer who made the request, and type decides
        /// whether the window is a request dialog or plain chat.
        /// </summary>
        public Group4ActionForm(XPeer peer, XGroup group, Guid id, XAskJoinType type, XPeer ai)
        {
            InitializeComponent();

            m_prompt_font = new System.Drawing.Font("Verdana", 10, System.Drawing.FontStyle.Bold);
            m_text_font = new System.Drawing.Font("Verdana", 10, System.Drawing.FontStyle.Regular);
            m_my_color = RtfColor.Black;
            m_other_color = RtfColor.Blue;
            m_action_color = RtfColor.Green;

            m_current_peer = peer;
            m_current_group = group;
            m_id = id;
            m_type = type;
            m_action_initiator = ai;
            m_guests = CollectionsFactory.CreateArrayList();

            // Runs after InitializeComponent, so the key-like texts such as "Button.Accept" set in
            // the designer are replaced with localized strings.
            LocalizedString.LocalizeComponents(this);

            // Example: XAJT_JOIN shows both buttons and, below, disables the text box and Send;
            // XAJT_NA does the reverse.
            acceptBtn.Visible = type != XAskJoinType.XAJT_NA;
            ImageHelper.SetImageToButton(acceptBtn, ZalteVanImageIndex.ON, System.Drawing.ContentAlignment.MiddleLeft);
            refuseBtn.Visible = type != XAskJoinType.XAJT_NA;
            ImageHelper.SetImageToButton(refuseBtn, ZalteVanImageIndex.OFF, System.Drawing.ContentAlignment.MiddleLeft);
            this.Icon = ImageHelper.GetIcon("image.LogoSE");

            myDiag.Enabled = m_type == XAskJoinType.XAJT_NA;
            sendBtn.Enabled = m_type == XAskJoinType.XAJT_NA;
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && ( components != null ))
			{
				components.Dispose( );
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Set only by DisableButtons; the accept and refuse handlers disable the buttons directly
        /// and leave this flag unchanged.
        /// </summary>
        private bool buttonsDisabled = false;
        public bool ButtonsDisabled
        {
            get
            {
                return buttonsDisabled;
            }
        }

        /// <summary>
        /// Can be called from any thread; off the UI thread, Invoke runs the delegate on the UI
        /// thread and blocks until it finishes.
        /// </summary>
        public void DisableButtons()
        {
            System.Windows.Forms.MethodInvoker m = delegate {
                buttonsDisabled = true;
                acceptBtn.Enabled = false;
                refuseBtn.Enabled = false;
            };

            if (InvokeRequired)
            {
                base.Invoke(m);
            }
            else
            {
                m();
            }
        }

        public void AddGuest(XPeer _p)
        {
            // The local peer is never added as its own guest. Duplicates are not filtered, so
            // adding the same peer twice stores it twice.
            if (_p != null && _p.Id != m_current_peer.Id)
            {
                lock(m_guests)
                {
                    m_guests.Add(_p);
                }
            }
        }

        public void AddGuest(XGroup _g)
        {
            if (_g != null)
            {
                lock (m_guests)
                {
                    m_guests.Add(_g);
                }
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelBot = new System.Windows.Forms.Panel();
			this.acceptBtn = new System.Windows.Forms.Button();
			this.refuseBtn = new System.Windows.Forms.Button();
			this.myDiag = new System.Windows.Forms.TextBox();
			this.panelTop = new System.Windows.Forms.Panel();
			this.diagHistory = new CustomUIControls.ExRichTextBox();
			this.sendBtn = new System.Windows.Forms.Button();
			this.panelBot.SuspendLayout();
			this.panelTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelBot
			// 
			this.panelBot.Controls.Add(this.acceptBtn);
			this.panelBot.Controls.Add(this.refuseBtn);
			this.panelBot.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBot.Location = new System.Drawing.Point(0, 190);
			this.panelBot.Name = "panelBot";
			this.panelBot.Size = new System.Drawing.Size(400, 40);
			this.panelBot.TabIndex = 6;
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
			// myDiag
			// 
			this.myDiag.AcceptsReturn = true;
			this.myDiag.AcceptsTab = true;
			this.myDiag.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
			this.myDiag.Location = new System.Drawing.Point(8, 144);
			this.myDiag.MaxLength = 255;
			this.myDiag.Multiline = true;
			this.myDiag.Name = "myDiag";
			this.myDiag.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.myDiag.Size = new System.Drawing.Size(320, 40);
			this.myDiag.TabIndex = 0;
			this.myDiag.KeyUp += new System.Windows.Forms.KeyEventHandler(this.myDiag_KeyUp);
			// 
			// panelTop
			// 
			this.panelTop.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.panelTop.Controls.Add(this.diagHistory);
			this.panelTop.Controls.Add(this.myDiag);
			this.panelTop.Controls.Add(this.sendBtn);
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(400, 192);
			this.panelTop.TabIndex = 5;
			// 
			// diagHistory
			// 
			this.diagHistory.Anchor = ((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom);
			this.diagHistory.HiglightColor = RtfColor.White;
			this.diagHistory.Location = new System.Drawing.Point(8, 3);
			this.diagHistory.Name = "diagHistory";
			this.diagHistory.Size = new System.Drawing.Size(384, 135);
			this.diagHistory.TabIndex = 2;
			this.diagHistory.Text = "";
			this.diagHistory.TextColor = RtfColor.Black;
			// 
			// sendBtn
			// 
			this.sendBtn.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.sendBtn.Location = new System.Drawing.Point(336, 152);
			this.sendBtn.Name = "sendBtn";
			this.sendBtn.Size = new System.Drawing.Size(56, 24);
			this.sendBtn.TabIndex = 1;
			this.sendBtn.Text = "Button.Send";
			this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
			// 
			// Group4ActionForm
			// 
			this.AcceptButton = this.acceptBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(400, 230);
			this.Controls.Add(this.panelBot);
			this.Controls.Add(this.panelTop);
			this.Name = "Group4ActionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Title.RegisterRequest";
			this.panelBot.ResumeLayout(false);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

        private void acceptBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Precondition: request mode with a single guest that is an XGroup; otherwise the
                // exception goes to the catch below and the window stays open.
                Assert.True(m_type != XAskJoinType.XAJT_NA && m_guests.Count == 1 && m_guests[0] is XGroup);
                // The request initiator is passed as the peer joining or leaving, and the local
                // peer as the one who accepts.
                Accept(Type, Id, m_current_peer, m_action_initiator, (XGroup)m_guests[0]);
                acceptBtn.Enabled = false;
                refuseBtn.Enabled = false;
                // Reached only if Accept returns. Accept catches its own errors, so service
                // failures still show an error and then close the window.
                this.Close();
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        /// <param name="newPeer">Another peer</param>
        /// <param name="grp">The group newPeer wants to join/leave</param>
        private void Accept(XAskJoinType ct, Guid confId, XPeer acp, XPeer newPeer, XGroup grp)
        {
            try
            {
                string s;
                // Only join and leave are handled; any other type sends nothing.
                switch (ct)
                {
                    case XAskJoinType.XAJT_JOIN:
                        s = LocalizedString.Get("peer_accepted", new object[] { acp.Name, newPeer.Name, grp.Name });
                        // The acceptance notice is sent before the join itself, and both calls use
                        // the same localized text.
                        PMZalreTix.Root.GroupService.AskForAction(newPeer, grp.Id, confId, XGroupAction.XGA_ACCEPT, s);
                        PMZalreTix.Root.GroupService.Join(grp.Id, newPeer.Id, s);
                        break;
                    case XAskJoinType.XAJT_LEAVE:
                        // The same "peer_left_accepted" text is built separately for the notice
                        // and for the leave call.
                        PMZalreTix.Root.GroupService.AskForAction(newPeer, grp.Id, confId, XGroupAction.XGA_ACCEPT, LocalizedString.Get("peer_left_accepted", new object[] { acp.Name, newPeer.Name, grp.Name }));
                        PMZalreTix.Root.GroupService.Leave(newPeer.Id, grp.Id, LocalizedString.Get("peer_left_accepted", new object[] { acp.Name, newPeer.Name, grp.Name }));
                        break;
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        /// <summary>
        /// The request type and conversation id are read from the form passed in as c, not from
        /// this instance's fields.
        /// </summary>
        private void Refused(Group4ActionForm c, XPeer acp, XPeer _newPeer, XGroup _grp)
        {
            try
            {
                string s;
                switch (c.Type)
                {
                    case XAskJoinType.XAJT_JOIN:
                        s = LocalizedString.Get("peer_refused", new object[] { acp.Name, _newPeer.Name, _grp.Name });
                        // A refused join first removes the peer locally, then sends the reject
                        // twice: to the peer with the text under the "msg" key, and through
                        // AskForAction.
                        PMZalreTix.Root.GroupService.DeletePeerLocally(_newPeer.Id, _grp.Id, false);
                        var content_add = new System.Collections.Generic.Dictionary<string, object>();
                        content_add.Add("msg", s);
                        PMZalreTix.Root.GroupService.AskForActionForPeer(_newPeer.Id, _grp.Id, c.Id, XGroupAction.XGA_REJECT, content_add);
                        PMZalreTix.Root.GroupService.AskForAction(_newPeer, _grp.Id, c.Id, XGroupAction.XGA_REJECT, s);
                        break;
                    case XAskJoinType.XAJT_LEAVE:
                        s = LocalizedString.Get("peer_left_refused", new object[] { acp.Name, _newPeer.Name, _grp.Name });
                        // A refused leave sends a direct message plus an XGA_DIAG action instead
                        // of a reject, so the peer stays in the group.
                        PMZalreTix.Root.PeerService.SendMessage(_newPeer.Id, s);
                        PMZalreTix.Root.GroupService.AskForAction(_newPeer, _grp.Id, c.Id, XGroupAction.XGA_DIAG, s);
                        break;
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        private void SendMessage(Guid id, IList guests, string msg)
        {
        }

        private void refuseBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                Assert.True(m_type != XAskJoinType.XAJT_NA && m_guests.Count == 1 && m_guests[0] is XGroup);
                // The confirmation prompt is shown before Refused runs.
                PMZalreTix.Root.PromptFactory.ShouldAsk(
                    "Message.User.JoinRefused",
                    "AskFor.CheckInConfirm",
                    LocalizedString.Get("Message.User.JoinRefused"),
                    true);

                Refused(this, m_current_peer, m_action_initiator, (XGroup)m_guests[0]);
                acceptBtn.Enabled = false;
                refuseBtn.Enabled = false;
                this.Close();
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Empty or invalid input raises an exception that is shown as an error. The finally block
        /// returns focus to the input box either way.
        /// </summary>
        private void sendBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (!myDiag.Text.IsValid())
                    throw new Exception(LocalizedString.Get("invalid_message"));
                
                // The lock serializes writes to the history box with AddMessage, which locks the
                // same object.
                lock(diagHistory)
                {
                    // Own lines show as "name > " in bold followed by the text in regular weight,
                    // both in black.
                    diagHistory.AppendTextAsRtf(m_current_peer.Name + " > ", m_prompt_font, m_my_color);
                    diagHistory.AppendTextAsRtf(myDiag.Text + "\r\n", m_text_font, m_my_color);
                    diagHistory.ScrollToEnd();
    
                    // The text is passed on before the box is cleared; clearing it first would
                    // send an empty string.
                    SendMessage(m_id, m_guests, myDiag.Text);
                    myDiag.Text = "";
                }
            }
            catch (Exception ex)
            {
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
            finally
            {
                myDiag.Focus();
                myDiag.Select();
            }
        }

        /// <summary>
        /// Enter sends the line and Alt+Enter inserts a line break. Runs on KeyUp, after the
        /// multiline box has already inserted the Enter newline.
        /// </summary>
        private void myDiag_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Alt && e.KeyCode == Keys.Enter)
            {
                // Removes the newline the box just inserted, so "hi\r\n" is sent as "hi". Text
                // that is all whitespace becomes empty and is refused by sendBtn_Click.
                myDiag.Text = myDiag.Text.TrimEnd();
                sendBtn_Click(this, e);
                e.Handled = true;
                // Clears the box even when sending failed, so rejected text is not kept.
                myDiag.Text = "";
            }

            if (e.Alt && e.KeyCode == Keys.Enter)
            {
                myDiag.AppendText("\r\n");
                e.Handled = true;
            }

            myDiag.Focus();
            myDiag.Select();
        }

        /// <summary>
        /// Safe to call from any thread. The sender must be an XPeer or XGroup; an invalid message
        /// is ignored without an error.
        /// </summary>
        public void AddMessage(object _from, string _msg)
        {
            Assert.IsValid(_from);
            Assert.True(_from is XPeer || _from is XGroup);

            if (!_msg.IsValid())
                return;

            if (diagHistory.InvokeRequired)
            {
                // Re-enters this method on the UI thread, where InvokeRequired is false and the
                // else branch does the writing.
                diagHistory.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    AddMessage(_from, _msg);
                }); 
            }
            else
            {
                // Used only if _from matches neither type, which the assertion above already
                // excludes.
                string fromName = "<unknown>";

                try
                {
                    if (_from is XPeer)
                        fromName = ((XPeer)_from).Name;
                    else if (_from is XGroup)
                        fromName = ((XGroup)_from).Name;

                    lock (diagHistory)
                    {
                        // In request mode with a single group guest, the first message is shown as
                        // the green request text between blank lines and gets no sender prefix.
                        if(this.m_type != XAskJoinType.XAJT_NA && m_guests.Count == 1 && m_guests[0] is XGroup && m_is_first_msg)
                        {
                            diagHistory.AppendTextAsRtf("\r\n" + _msg + "\r\n\r\n", m_prompt_font, m_action_color);
                            this.m_is_first_msg = false;
                            return;
                        }

                        diagHistory.AppendTextAsRtf(fromName, m_prompt_font, m_other_color);
                        diagHistory.AppendTextAsRtf(" > ", m_prompt_font, m_other_color);
                        diagHistory.AppendTextAsRtf(_msg + "\r\n", m_text_font, m_other_color);
                        // Other lines use the sender name and blue text; this scrolls to the
                        // caret, while sendBtn_Click uses ScrollToEnd.
                        diagHistory.ScrollToCaret();
                    }
                }
                finally
                {
                    myDiag.Focus();
                    myDiag.Select();
                }
            }
        }
	}
}
