/*
 * Wraps one outgoing message with its header and a resend counter. It keeps the message id
 * captured at construction, so MessageId survives Dispose. Merge and RemoveFragment edit the
 * header's AttachedParameters under a lock on the instance.
 */
namespace Network
{
	using Com.EltaNex.Common.Network;
	using Com.EltaNex.Common.ToolBox;
	using System;
	using System.Threading;
	
	#region Delivery
	
	public class Delivery : IDisposable
	{
		MessageHeader m_mh = null;
		IMMessage m_msg = null;
		Guid m_mid = Guid.Empty;
		/// <summary>
		/// Being a byte, the resend counter holds values from 0 to 255.
		/// </summary>
		byte resend = 0;
		private Delivery() {}
		
		public Delivery(MessageHeader mh, IMMessage msg) {
			Assert.IsValid(mh, "message_header");
			Assert.IsValid(msg, "message");
			m_mid = mh.MessageID;
			m_mh = mh;
			m_msg = msg;
		}
		
		public byte Resend {
			get { return resend; }
			set { resend =  value;}
		}
		
		public MessageHeader Header 
		{
			get { return m_mh; }
		}
		public IMMessage Message 
		{
			get { return m_msg; }
		}
		
		public void Dispose() 
		{
			Interlocked.Exchange<MessageHeader>(ref m_mh, null);
			Interlocked.Exchange<IMMessage>(ref m_msg, null);
		}
		
		public bool IsDisposed
		{
			// Also reports disposed once the message itself is disposed, even if Dispose here was
			// never called.
			get { return (m_mh == null || m_msg == null || m_msg.isDisposed); }
		}
		
		public Guid MessageId {
			get { return m_mid; }
		}
		
		public void Merge(Delivery d) 
		{
			if (d == null || m_mh == null)
				return;
			if (d.Header.MessageID != m_mh.MessageID)
				return;
			Console.WriteLine("<<{0}~{1}>>", m_mh.AttachedParameters.Count, d.m_mh.AttachedParameters.Count);
			lock (this) 
			{
				// Only parameters not already present are added, so duplicates are skipped; for
				// example, {1,2} merged with {2,3} gives {1,2,3}.
				foreach (int i in d.m_mh.AttachedParameters) 
				{
					if (!m_mh.AttachedParameters.Contains(i))
					    m_mh.AttachedParameters.Add(i);
				}
			}
		}
	
		public void RemoveFragment(int idx) 
		{
			if (m_mh == null)
				return;
			lock (this) 
			{
				if (m_mh.AttachedParameters.Contains(idx))
					m_mh.AttachedParameters.Remove(idx);
			}
		}
	}
	#endregion
}
