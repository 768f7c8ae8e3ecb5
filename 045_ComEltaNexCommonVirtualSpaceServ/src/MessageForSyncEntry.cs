/*
 * Serializable record pairing a message ID with its date and a peer ID. Only the constructor
 * checks the date with Assert.Date; the property setters assign values without validation.
 */
using System;
using Com.EltaNex.Common.ToolBox;

namespace Com.EltaNex.Common.VirtualSpaceService
{
    [Serializable]
    public class MessageForSyncEntry
    {
        private DateTime m_date;
        private Guid m_mid;
        private Guid m_pid;

        public MessageForSyncEntry(Guid mid, DateTime dt, Guid pid)
        {
            Assert.Date(dt, "dt");
            m_date = dt;
            m_mid = mid;
            m_pid = pid;
        }

        public Guid MessageId
        {
            get { return m_mid; }
            set { m_mid = value; }
        }

        public DateTime MessageDate
        {
            get { return m_date; }
            set { m_date = value; }
        }

        public Guid PeerReplyId
        {
            get { return m_pid; }
            set { m_pid = value; }
        }
    }
}
