/*
 * Event data for a change to a group delegation. It names the group, the peer, the delegation, the
 * kind of change, and any exception that occurred.
 */
using System;

namespace Com.EltaNex.Common.GroupService
{
    public class GroupDelegationEventArgs : EventArgs
    {
        private readonly IGroup _group;
        private readonly Com.EltaNex.Common.PeerService.IPeer _peer = null;
        private readonly Com.EltaNex.Common.CalneDex.IDelegation _delegation;
        private readonly ChangeType _ct;
        private readonly Exception _ex;

        /// <summary>
        /// Every argument is stored as passed, with no null checks. A null exception presumably
        /// means success, but code reading ExceptionThrown has to check for null itself.
        /// </summary>
        public GroupDelegationEventArgs(Exception ex, IGroup grp, Com.EltaNex.Common.PeerService.IPeer p, Com.EltaNex.Common.CalneDex.IDelegation d, ChangeType ct)
        {
            _group = grp;
            _peer = p;
            _delegation = d;
            _ct = ct;
            _ex = ex;
        }
        public IGroup Group
        {
            get { return _group; }
        }
        public Com.EltaNex.Common.PeerService.IPeer Peer
        {
            get { return _peer; }
        }
        public Com.EltaNex.Common.CalneDex.IDelegation Delegation
        {
            get { return _delegation; }
        }
        public ChangeType TypeOfChange
        {
            get { return _ct; }
        }
        public Exception ExceptionThrown
        {
            get { return _ex; }
        }
    }
}
