using System;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.CalneDex.SEConference
{
    /// <summary>
    /// Base for conference messages; subclasses supply sender and content.
    /// </summary>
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
            // Local time, fixed when the message object is built.
            creationTime = DateTime.Now;
        }

        public override string ToString()
        {
            // Throws if FromPeer is null.
            return String.Format("Sender : {0}", FromPeer.Id);
        }
    }
}
