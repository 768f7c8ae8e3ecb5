/*
 * An exception type that can carry a peer and a document. The two-argument constructor passes each
 * to Assert.Argument before storing them, while the other constructors leave both unset.
 */
using System;
using System.Runtime.Serialization;

namespace Com.EltaNex.Common.Exceptions
{
    [SerializableAttribute]
    public class NotCheckedOutException : EltaNexException
    {
        Com.EltaNex.Common.PeerService.IPeer m_peer;

        /// <summary>
        /// Has a public setter, so callers using the message-only constructors can attach the peer
        /// afterwards; otherwise it stays null.
        /// </summary>
        public Com.EltaNex.Common.PeerService.IPeer Peer
        {
            get { return m_peer; }
            set { m_peer = value; }
        }
        Com.EltaNex.Common.DocumentService.IDocument m_document;

        public Com.EltaNex.Common.DocumentService.IDocument Document
        {
            get { return m_document; }
            set { m_document = value; }
        }
        
        public NotCheckedOutException()
            : base()
        { }
        public NotCheckedOutException(Com.EltaNex.Common.PeerService.IPeer p,Com.EltaNex.Common.DocumentService.IDocument d)
            :base()
        {Com.EltaNex.Common.ToolBox.Assert.Argument(p, "p");
            Com.EltaNex.Common.ToolBox.Assert.Argument(d, "d");
            m_peer = p;
            m_document = d;
        }
        public NotCheckedOutException(string m)
            : base(m)
        { }
        /// <summary>
        /// Hands everything to the base class and assigns neither field here.
        /// </summary>
        protected NotCheckedOutException(SerializationInfo i, StreamingContext c)
            : base(i, c)
        { }
        public NotCheckedOutException(string m, Exception e)
            : base(m, e)
        { }
    }
}
