/*
 * Event data describing a transfer of one content item in a group. It carries optional named
 * properties and a flag for whether the transfer must run to completion.
 */
using System;
using System.Collections.Generic;

namespace Com.EltaNex.Common.FileTransfer
{
    public class TransferInfo : EventArgs
    {
        private readonly Guid _gid;
        private readonly Guid _cid;
        /// <summary>
        /// Null until the Properties setter is called. Readers must handle a missing dictionary.
        /// </summary>
        private Dictionary<string, object> _props = null;
        /// <summary>
        /// The only constructor always overwrites this default with its argument.
        /// </summary>
        private readonly bool _completeRequired = true;

        public TransferInfo(Guid gid, Guid cid, bool completeRequired)
        {
            _gid = gid;
            _cid = cid;
            _completeRequired = completeRequired;
        }

        public Guid GroupId
        {
            get { return _gid; }
        }

        public Guid ContentId
        {
            get { return _cid; }
        }

        public Dictionary<string, object> Properties
        {
            get { return _props; }
            set { _props = value; }
        }

        public bool CompleteRequired
        {
            get { return _completeRequired; }
        }
    }
}
