/*
 * A serializable record of one method call sent from one peer to another within a group: type,
 * object, method index, date and serialized arguments. The arguments are plain when ArgsHash is
 * empty; otherwise they are encrypted for the group and current recipient, and the hash is of the
 * plain bytes. ReCryptArguments re-targets the entry to a new recipient, and UnCryptArguments
 * turns the arguments back into an object array.
 */
using System;
using System.IO;
using Com.EltaNex.Common.Serialization;
using Com.EltaNex.Common.ToolBox;

using Com.EltaNex.Common.ToolBox.Security.Cryptography;

namespace Com.EltaNex.Common.VirtualSpaceService
{   
	[Serializable]
	public class RedoLogEntry : IRedoLogEntry
	{
		private Guid m_message_id = Guid.Empty;
		
		private Guid m_gid;
		
		private Guid m_fpid;
		
		private Guid m_tpid;
		
		private DateTime m_date;
		
		private Guid m_type_id;
		
		private Guid m_oi;
		
		private int m_midx;
		
		private byte[] m_args;
		
		private bool m_local;

		private byte[] args_hash;

		
		/// <summary>
		/// Fields marked NonSerialized hold default values (0, null) in a deserialized copy, so the
		/// replay counter and the delegate stay on this peer.
		/// </summary>
		[NonSerialized]
		private int m_lastInvalidReplay = 0;
		
		[NonSerialized]
		private Test m_crDel = null;
		
		public RedoLogEntry(Guid mid, Guid gid, Guid fpid,
		              Guid tpid, DateTime dt, Guid tid, Guid oi, int midx, byte[] args, byte[] args_hash)
		{
			Assert.Date(dt, "dt");
			m_message_id = mid;
			m_gid = gid;
			m_fpid = fpid;
			m_tpid = tpid;
			m_date = dt;
			m_type_id = tid;
			m_oi = oi;
			m_midx = midx;
			m_args = args;
			this.args_hash = args_hash;
		}
		
		private bool m_ack = false;
		
		public bool CanAck { get { return m_ack; } set { m_ack = value; } }
		
		public int LastInvalidReplay
		{
			get
			{
				return m_lastInvalidReplay;
			}
			set
			{
				m_lastInvalidReplay = value;
			}
		}
		public Guid MessageId
		{
			get
			{
				return m_message_id;
			}
			set
			{
				m_message_id = value;
			}
		}
		
		public Guid Group
		{
			get
			{
				return m_gid;
			}
			set
			{
				m_gid = value;
			}
		}
		
		public Guid From
		{
			get
			{
				return m_fpid;
			}
			set
			{
				m_fpid = value;
			}
		}

		public byte[] ArgsHash
		{
			get
			{
				return args_hash;
			}
		}

		
		public Guid To
		{
			get
			{
				return m_tpid;
			}
			set
			{
				m_tpid = value;
			}
		}
		
		public DateTime InvocationDate
		{
			get
			{
				return m_date;
			}
			set
			{
				m_date = value;
			}
		}
		
		public Guid TypeId
		{
			get
			{
				return m_type_id;
			}
			set
			{
				m_type_id = value;
			}
		}
		
		public Guid ObjectId
		{
			get
			{
				return m_oi;
			}
			set
			{
				m_oi = value;
			}
		}
		
		
		public int MethodIndex
		{
			get
			{
				return m_midx;
			}
			set
			{
				m_midx = value;
			}
		}
		
		public byte[] Args
		{
			get
			{
				return m_args;
			}
			set
			{
				m_args = value;
			}
		}
		
		/// <summary>
		/// An entry received from another peer is replayed here; a local one was first executed here.
		/// </summary>
		public bool IsReplay
		{
			get { return !m_local; }
		}

		public bool Local
		{
			get
			{
				return m_local;
			}
			set
			{
				m_local = value;
			}
		}
		
		public void ReCryptArguments(Guid tpid)
		{
			byte[] args;
			
			byte[] argsHash=null;
			
			// An empty hash marks plain arguments, which are used as they are.
			if( ByteArrayHelper.IsEmpty(args_hash) )
				args = m_args;
			else
			{
				// Decryption must use the old recipient, so m_tpid is changed only after this
				// step.
				args = AbstractCryptoManager.GetManager().DeCryptData(m_gid, m_tpid , m_args);
			
				argsHash = AbstractCryptoManager.GetManager().ComputeHash(args);
			
				// A mismatch throws before any field is changed, so the entry stays as it was.
				if( !ByteArrayHelper.AreEquals( argsHash, args_hash ) )
					throw new SECryptoException(String.Format("Hash values are not identiques"));
			}
			
			Console.Out.WriteLine( " \t ~> Recrypt for "+tpid );

			// The new recipient is set before encrypting, because EncryptData reads m_tpid.
			m_tpid = tpid;
			
			// A hash is computed only for arguments that were plain; for decrypted ones the
			// verified hash already equals args_hash, so it is kept.
			if( argsHash == null )
				args_hash = AbstractCryptoManager.GetManager().ComputeHash(args);
			
			m_args= AbstractCryptoManager.GetManager().EncryptData(m_gid, m_tpid, args);
		}
		
		public object[] UnCryptArguments()
		{
		
			MemoryStream mStream = null;

			try
			{
				
				// Uses the same empty-hash rule as ReCryptArguments to choose between plain and
				// encrypted arguments.
				if( ByteArrayHelper.IsEmpty(ArgsHash) )
					mStream = new MemoryStream(Args);
				else
				{	
					byte[] args = AbstractCryptoManager.GetManager().DeCryptData(Group, m_tpid , Args);
					
					byte[] argsHash = AbstractCryptoManager.GetManager().ComputeHash(args);
					
					if( !ByteArrayHelper.AreEquals( argsHash, ArgsHash ) )
						throw new SECryptoException(String.Format("Hash values are not identiques"));

					mStream = new MemoryStream(args);
				}
				// Anything other than an object array in the stream makes this cast throw
				// InvalidCastException.
				object[] oargs = (object[])SerializationHelper.DeserializeObject( mStream );
				
				return oargs;
			}
			finally
			{
				// Runs on every path, so the stream is also disposed when decryption, the hash
				// check or deserialization throws.
				if( mStream != null ) mStream.Dispose();
			}
		}

		public Test CanReplayDelegate
		{
			get
			{
				return m_crDel;
			}
			set
			{
				m_crDel = value;
			}
		}

	}
}
