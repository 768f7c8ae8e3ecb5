/*
 * Exception that can carry an IDocument and an IPeer, read and replaced through settable
 * properties, alongside the usual message, inner-exception and serialization constructors that
 * forward to the EltaNexException base.
 */
using System;
using System.Runtime.Serialization;

using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.Exceptions
{

	[Serializable()]
	public class AlreadyCheckedOutException : EltaNexException
	{
        #region Members
        IPeer m_peer;
        IDocument m_document;
        #endregion Members

        #region Constructors
		/// <summary>
		/// Only this constructor fills the document and peer, and it leaves the message to the base
		/// default; the other constructors leave both null until the properties are set.
		/// </summary>
		public AlreadyCheckedOutException ( IDocument d , IPeer p ) : base ( )
		{
            m_peer = p;
            m_document = d;
		}

		public AlreadyCheckedOutException ( string m ) : base ( m )
		{
		}

		protected AlreadyCheckedOutException (SerializationInfo i, StreamingContext c) : base ( i , c )
		{
		}

		public AlreadyCheckedOutException ( string m , System.Exception e )
			: base ( m, e )
		{
		}
        #endregion Constructors

        #region Properties
         public IPeer Peer
        {
            get { return m_peer; }
            set { m_peer = value; }
        }

        public IDocument Document
        {
            get { return m_document; }
            set { m_document = value; }
        }
        #endregion Properties
	}
}
