/*
 * Event data naming a content item within a group. The item's bytes can be attached after
 * construction.
 */
using System;

namespace Com.EltaNex.Common.FileTransfer
{
    public class TransferContent : EventArgs
    {
        private readonly Guid _gid;
        private readonly Guid _cid;

        /// <summary>
        /// Stays null until a caller assigns Content. Unlike the two ids, it can be replaced at any
        /// time.
        /// </summary>
        byte[] _content = null;

        public TransferContent(Guid gid, Guid cid)
        {
            _gid = gid;
            _cid = cid;
        }

        public Guid GroupId
        {
            get { return _gid; }
        }

        public Guid ContentId
        {
            get { return _cid; }
        }

        public byte[] Content
        {
            get { return _content; }
            set { _content = value; }
        }
    }
}
