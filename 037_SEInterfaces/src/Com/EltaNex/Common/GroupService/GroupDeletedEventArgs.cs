/*
 * Event data raised when a peer leaves or deletes a group. It also returns the handler's decision
 * through Accept.
 */
using System;
using SEInterfaces;

namespace Com.EltaNex.Common.GroupService
{
    public class GroupDeletedEventArgs : EventArgs
    {
        private readonly Guid _gid;
        private readonly Guid _pid;
        private readonly DateTime _leftDate;
        private readonly GroupCharacteristic _gc;
        /// <summary>
        /// Starts at true. A handler sets it to false to refuse, and the raiser reads it back
        /// afterwards.
        /// </summary>
        private bool _accept = true;

        public GroupDeletedEventArgs(Guid gid, Guid pid, DateTime t, int flag)
        {
            _gid = gid;
            _pid = pid;
            _leftDate = t;
            // The cast does not validate the value: any integer, including combinations or
            // undefined values, is stored unchanged.
            _gc = (GroupCharacteristic)flag;
        }

        public Guid GroupId
        {
            get { return _gid; }
        }

        public Guid PeerId
        {
            get { return _pid; }
        }

        public DateTime LeftDate
        {
            get { return _leftDate; }
        }

        public bool Accept
        {
            get { return _accept; }
            set { _accept = value; }
        }

        public GroupCharacteristic GroupCharacteristic
        {
            get { return _gc; }
        }
    }
}
