/*
 * Base for conference chat messages. Subclasses supply the sender and the content. The base
 * records the moment the instance was built and can render itself as one line in a RichTextBox.
 */
using System;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex.SEConference
{
    [Serializable]
    public abstract class SEConfMessage
    {
        public abstract IPeer FromPeer
        {
            get;
        }
        public abstract Object MessageContent
        {
            get;
        }

        private DateTime creationTime;
        public DateTime CreationTime
        {
            get { return creationTime; }
        }

        public SEConfMessage()
        {
            // Local time of construction, not of sending or receiving. It is the time shown by
            // Show.
            creationTime = DateTime.Now;
        }

        /// <summary>
        /// Appends the message to a conversation box: sender, time and content on one line, the
        /// local peer's own messages in blue.
        /// </summary>
        public virtual void Show(System.Windows.Forms.RichTextBox box, IPeer localPeer)
        {
            // Moving the selection to the end first makes the colour apply to the appended text
            // rather than to existing text. With a null localPeer every line is black. The {1:t}
            // format prints the short time pattern of the current culture.
            box.SelectionStart = box.TextLength;
            box.SelectionColor = localPeer != null && FromPeer.Id == localPeer.Id ? System.Drawing.Color.Blue : System.Drawing.Color.Black;
            box.AppendText(String.Format("{0} ({1:t}): {2}\n", FromPeer.Name, CreationTime, MessageContent));
        }

        /// <summary>
        /// Identifies the message only by the sender's Id, not by its content or time.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Sender : {0}", FromPeer.Id);
        }
    }
}
