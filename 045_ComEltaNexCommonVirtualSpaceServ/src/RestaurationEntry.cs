/*
 * Records one restoration for a peer: its id, creation time, whether it is closed and why, and a
 * group count. A second constructor copies every field from an existing entry but takes a new
 * count. Entries are serializable so they can be stored, but the group count is not kept.
 */
#region using

using System;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;

#endregion

namespace Com.EltaNex.Common.VirtualSpaceService
{
    [Serializable]
    class RestaurationEntry : IRestaurationEntry
    {
        protected Guid id;
        readonly Guid peerid;
        bool closed;
        readonly DateTime creationDate;
        RestaurationClosingReason closingCause;

        /// <summary>
        /// Because this field is not serialized, a deserialized entry reports a GroupsCount of 0,
        /// whatever count it was created with.
        /// </summary>
        [NonSerialized]
        readonly int grpNb = 0;

        public RestaurationEntry(Guid peerid, int nb)
        {
            this.peerid = peerid;
            this.id = Guid.NewGuid();
            this.closed = false;
            // The timestamp is local time, taken once at creation.
            this.creationDate = DateTime.Now;
            this.closingCause = RestaurationClosingReason.Normal;
            this.grpNb = nb;
        }

        public RestaurationEntry(IRestaurationEntry re, int nb)
        {
            this.peerid = re.Peerid;
            this.id = re.Id;
            this.closed = re.Closed;
            this.creationDate = re.CreationDate;
            this.closingCause = re.ClosingCause;
            this.grpNb = nb;
        }
    
        public Guid Id
        {
            get { return id; }
        }

        public Guid Peerid
        {
            get { return peerid; }
        }

        public bool Closed
        {
            get { return closed; }
            set { closed = value; }
        }

        public DateTime CreationDate
        {
            get { return creationDate; }
        }

        public RestaurationClosingReason ClosingCause
        {
            get { return closingCause; }
            set { closingCause = value; }
        }

        public int GroupsCount
        {
            get { return grpNb; }
        }
    }
}
