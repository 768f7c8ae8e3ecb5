using System;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.PM;
using ZalreTix.Remote.EventArgument;

namespace ZalreTix.Forms.Conference
{
    /// <summary>
    /// A conversation's window: the messages said (from the conference's history, then as they come)
    /// and a line to send a new one to its peers.
    /// </summary>
    public class ConferenceView : Form
    {
        private readonly TextBox messages = new TextBox { Name = "messagesTB", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private readonly TextBox input = new TextBox { Name = "inputTB", Dock = DockStyle.Fill };
        private readonly Button send = new Button { Name = "sendBtn", Text = "Button.Send", Dock = DockStyle.Right, AutoSize = true };
        private SEConferenceData conferenceData;

        public ConferenceView()
        {
            Text = LocalizedString.Get("Title.Conference");
            Width = 420;
            Height = 360;
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 26 };
            bottom.Controls.Add(input);
            bottom.Controls.Add(send);
            Controls.Add(messages);
            Controls.Add(bottom);
            // Pressing Enter in the input line clicks Send.
            AcceptButton = send;
            send.Click += delegate { Send(); };
            LocalizedString.LocalizeComponents(this);
        }

        public SEConferenceData ConferenceData
        {
            get { return conferenceData; }
            set
            {
                // Setting the data replaces what is shown with its history. Null leaves the window
                // empty.
                conferenceData = value;
                messages.Clear();
                if (value != null)
                    foreach (XConfMessageArgs message in value.History)
                        Show(message);
            }
        }

        public Guid ConferenceId
        {
            // This is Guid.Empty while no conference is set.
            get { return conferenceData == null ? Guid.Empty : conferenceData.Id; }
        }

        /// <summary>A message of the conversation (sent or received) joins it and is shown.</summary>
        public void AddMessage(XConfMessageArgs message)
        {
            // ConferenceData must be set first. With none set, this throws NullReferenceException.
            conferenceData.AddMessage(message);
            Show(message);
        }

        /// <summary>Shows the window (before the given one when there is one), on the window's thread.</summary>
        public void SafeShow(Control parent = null)
        {
            if (InvokeRequired)
            {
                // The call is posted to the window's thread and returns before the window shows.
                BeginInvoke((MethodInvoker)(() => SafeShow(parent)));
                return;
            }
            if (!Visible)
            {
                // When the parent sits inside a form, that form owns the window. Otherwise the
                // window is shown with no owner.
                if (parent != null && parent.FindForm() != null)
                    Show(parent.FindForm());
                else
                    Show();
            }
            // This runs even when the window is already visible, bringing it forward.
            Activate();
        }

        private void Show(XConfMessageArgs message)
        {
            // The sender is shown by contact name, or by peer id when there is no root or no
            // contact for it.
            PMContact from = PMZalreTix.Root == null ? null : PMZalreTix.Root.PMContacts[message.FromPeer];
            messages.AppendText(string.Format("{0}: {1}\r\n", from == null ? message.FromPeer.ToString() : from.Name, message.Message));
        }

        private void Send()
        {
            string text = input.Text.Trim();
            // Blank or whitespace-only text is not sent, and nothing is sent before a conference
            // is set.
            if (text.Length == 0 || conferenceData == null)
                return;
            conferenceData.SendMessage(text);
            input.Clear();
        }
    }
}
