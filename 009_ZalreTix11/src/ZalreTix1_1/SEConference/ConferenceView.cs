using System;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Applications.SEConference;
using Com.EltaNex.Common.CalneDex.SEConference;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.UI;
using CustomUIControls;

namespace ZalreTix1_1.SEConference
{
    /// <summary>
    /// The window of one conference: its members (online or not), the messages, and the box to
    /// write one (sent to every member through the conference data).
    /// </summary>
    public class ConferenceView : FlashForm
    {
        private readonly ListBox membersList = new ListBox();
        private readonly RichTextBox messagesBox = new RichTextBox();
        private readonly TextBox inputBox = new TextBox();
        /// <summary>
        /// Null until ConferenceData is set. AddMessage and Send both need it.
        /// </summary>
        private SEConferenceData conferenceData;

        public ConferenceView()
        {
            this.Text = LocalizedString.Get("Menu.Conference");
            this.Icon = ImageHelper.GetIcon("image.LogoSE");
            this.ClientSize = new Size(520, 360);
            this.membersList.Dock = DockStyle.Right;
            this.membersList.Width = 140;
            this.messagesBox.Dock = DockStyle.Fill;
            this.messagesBox.ReadOnly = true;
            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 32 };
            this.inputBox.SetBounds(4, 5, 400, 20);
            this.inputBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Button send = new Button { Text = LocalizedString.Get("Button.Send"), Anchor = AnchorStyles.Right | AnchorStyles.Top };
            send.SetBounds(410, 4, 100, 23);
            send.Click += delegate { this.Send(); };
            bottom.Controls.AddRange(new Control[] { this.inputBox, send });
            this.Controls.Add(this.messagesBox);
            this.Controls.Add(this.membersList);
            // Docking is laid out from the last added control: the bottom panel and the member
            // list take their edges before the messages fill the rest.
            this.Controls.Add(bottom);
            // Enter in the input box sends the message.
            this.AcceptButton = send;
        }

        public SEConferenceData ConferenceData
        {
            get { return this.conferenceData; }
            set
            {
                // The value must not be null. The list and messages are rebuilt from it, and every
                // member starts as offline.
                this.conferenceData = value;
                this.membersList.Items.Clear();
                foreach (IPeer p in value.Peers)
                    this.membersList.Items.Add(new Member(p));
                this.messagesBox.Clear();
                foreach (SEConfMessage msg in value.History)
                    msg.Show(this.messagesBox, value.LocalPeer);
            }
        }

        public Guid ConferenceId
        {
            // Guid.Empty while no conference data is set.
            get { return this.conferenceData == null ? Guid.Empty : this.conferenceData.Id; }
        }

        public void AddMessage(SEConfMessage message)
        {
            this.conferenceData.AddMessage(message);
            message.Show(this.messagesBox, this.conferenceData.LocalPeer);
        }

        public void SetOnLinePeer(Guid peerId, bool online)
        {
            // Every item with this peer id is updated, not only the first.
            for (int i = 0; i < this.membersList.Items.Count; i++)
            {
                Member m = (Member)this.membersList.Items[i];
                if (m.Peer.Id == peerId)
                {
                    m.Online = online;
                    // Setting the item again makes the list draw its new text.
                    this.membersList.Items[i] = m;
                }
            }
        }

        public void SafeShow()
        {
            this.SafeShow(null);
        }

        /// <summary>
        /// Shows the window from any thread (through the parent's thread when given).
        /// </summary>
        public void SafeShow(Control parent)
        {
            // BeginInvoke re-enters this method on the parent's thread, where InvokeRequired is
            // false. Without a parent, the window is shown on the calling thread.
            if (parent != null && parent.InvokeRequired)
            {
                parent.BeginInvoke(new MethodInvoker(delegate { this.SafeShow(parent); }));
                return;
            }
            if (!this.Visible)
                this.Show();
            this.BringToFront();
        }

        private void Send()
        {
            string text = this.inputBox.Text.Trim();
            // Empty or blank input sends nothing and leaves the box as it is.
            if (text.Length == 0)
                return;
            this.conferenceData.SendMessage(text);
            // Cleared only after SendMessage returns, so a failure keeps the text for another try.
            this.inputBox.Clear();
        }

        private class Member
        {
            public readonly IPeer Peer;
            public bool Online;
            public Member(IPeer p) { this.Peer = p; }
            /// <summary>
            /// The list box shows this text.
            /// </summary>
            public override string ToString() { return this.Online ? this.Peer.Name + " (" + LocalizedString.Get("online") + ")" : this.Peer.Name; }
        }
    }
}
