/*
 * Defines the FileTransfertMessage frame, which carries a step byte, a content id, a group id, an
 * optional fragment size and an optional list of int indexes. Encode writes a 4-byte big-endian
 * length, the id byte, the step byte, both Guids, then the size only when it is above zero, then 4
 * bytes for each index. Decode works out from the remaining length how many 4-byte fields follow.
 * It takes the first one as the size and the rest as indexes.
 */
using System;
using Com.DrareNor.Network.Message;

namespace Com.EltaNex.Common.FileTransfer.Message
{
	/// <summary>
	/// These values are cast to the single step byte on the wire.
	/// </summary>
	public enum FileTransfertStep : byte
	{
		Unknown = 0,
		AskForFile = 1,
		SendPieces = 2,
		CannotSend = 3,
		RequestInfo = 4,
		DocumentInfo = 5,
	}




	public class FileTransfertMessage : INetMessage
	{
		public const byte MessageId = 0x81; // FDecimal: 129

		Guid m_cid;
		Guid m_gid;
		/// <summary>
		/// Null only after the parameterless constructor until a Decode that gets past its length
		/// check; ByteLength throws while it is null.
		/// </summary>
		int[] m_idx_list;
		int m_size;
		FileTransfertStep m_step;


		public FileTransfertMessage()
		{
			m_step = FileTransfertStep.Unknown;
		}


		/// <summary>
		/// Only an empty content id is rejected; the group may be empty, and the size stays 0, so
		/// no size field is encoded.
		/// </summary>
		public FileTransfertMessage(Guid cid, Guid gid, FileTransfertStep step)
		{
			if (cid == Guid.Empty)
				throw new ArgumentNullException();

			m_cid = cid;
			m_gid = gid;
			m_idx_list = new int[0];
			m_step = step;
		}


		/// <summary>
		/// Empty ids, null indexes or a fragment size below 2000 all throw ArgumentNullException.
		/// </summary>
		public FileTransfertMessage(Guid cid, Guid gid, int[] idxs, int frgSize, FileTransfertStep step)
		{
			if (cid == Guid.Empty || gid == Guid.Empty || idxs == null || frgSize < 2000)
				throw new ArgumentNullException();

			m_cid = cid;
			m_gid = gid;
			m_idx_list = idxs;
			m_size = frgSize;
			m_step = step;
		}


		/// <summary>
		/// No argument checks; a size of 0 or less leaves the size field out.
		/// </summary>
		public FileTransfertMessage(Guid cid, Guid gid, int frgSize, FileTransfertStep step)
		{
			m_cid = cid;
			m_gid = gid;
			m_size = frgSize;
			m_idx_list = new int[0];
			m_step = step;
		}




		#region INetMessage Members
		public int Encode(byte[] buffer, int offset)
		{
			// For a size of 4096 and 3 indexes, len = 32 + 2 + 12 + 4 = 50, where the 2 covers the
			// id and step bytes, and the method returns 54.
			int len = 16 + 16 + 2 + 4 * m_idx_list.Length + ((m_size > 0) ? 4 : 0);

			Buffer.BlockCopy(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(len)), 0, buffer, offset, 4);
			buffer[offset + 4] = MessageId;
			buffer[offset + 5] = (byte)m_step;
			Buffer.BlockCopy(m_cid.ToByteArray(), 0, buffer, offset + 6, 16);
			Buffer.BlockCopy(m_gid.ToByteArray(), 0, buffer, offset + 6 + 16, 16);
			// Moves past the 6 bytes of prefix, id and step and the two Guids, so the size and
			// indexes follow the header.
			offset += 16 + 16 + 6;

			if (m_size > 0)
			{
				Buffer.BlockCopy(BitConverter.GetBytes(m_size), 0, buffer, offset, 4);
				offset += 4;
			}

			for (int i = 0; i < m_idx_list.Length; ++i)
			{
				Buffer.BlockCopy(BitConverter.GetBytes(m_idx_list[i]), 0, buffer, offset + i * 4, 4);
			}

			return len + 4;
		}

		public int Encode(ArraySegment<byte> buffer, int offset)
		{
			int len = 16 + 16 + 2 + 4 * m_idx_list.Length + ((m_size > 0) ? 4 : 0);

			Buffer.BlockCopy(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(len)), 0, buffer.Array, buffer.Offset + offset, 4);
			buffer.Array[buffer.Offset + (offset + 4)] = MessageId;
			buffer.Array[buffer.Offset + (offset + 5)] = (byte)m_step;
			Buffer.BlockCopy(m_cid.ToByteArray(), 0, buffer.Array, buffer.Offset + offset + 6, 16);
			Buffer.BlockCopy(m_gid.ToByteArray(), 0, buffer.Array, buffer.Offset + offset + 6 + 16, 16);
			offset += 16 + 16 + 6;

			if (m_size > 0)
			{
				Buffer.BlockCopy(BitConverter.GetBytes(m_size), 0, buffer.Array, buffer.Offset + offset, 4);
				offset += 4;
			}

			for (int i = 0; i < m_idx_list.Length; ++i)
			{
				Buffer.BlockCopy(BitConverter.GetBytes(m_idx_list[i]), 0, buffer.Array, buffer.Offset + offset + i * 4, 4);
			}

			return len + 4;
		}


		/// <summary>
		/// offset points at the step byte and length excludes the id byte. nb is the number of
		/// 4-byte fields after the 33 header bytes, so a length of 49 gives 4: the size plus 3
		/// indexes. Because integer division truncates toward zero, the early return happens only
		/// for lengths of 29 or less, leaving just the step set, and leftover bytes beyond a
		/// multiple of 4 are ignored.
		/// </summary>
		public void Decode(byte[] buffer, int offset, int length)
		{
			m_step = (FileTransfertStep)buffer[offset];
			int nb = (length - (16 + 16 + 1)) / 4;

			if (nb < 0)
				return;

			byte[] idTmp = new byte[16];

			Buffer.BlockCopy(buffer, offset + 1, idTmp, 0, 16);
			m_cid = new Guid(idTmp);

			Buffer.BlockCopy(buffer, offset + 1 + 16, idTmp, 0, 16);
			m_gid = new Guid(idTmp);

			m_idx_list = new int[0];

			if (nb > 0)
				m_size = BitConverter.ToInt32(buffer, 16 + 16 + 1 + offset);

			if (nb > 1)
			{
				m_idx_list = new int[nb - 1];

				for (int i = 0; i < nb - 1; ++i)
				{
					m_idx_list[i] = BitConverter.ToInt32(buffer, 16 + 16 + 1 + 4 + offset + i * 4);
				}
			}
		}


		/// <summary>
		/// Same parsing as the array overload, with positions shifted by buffer.Offset.
		/// </summary>
		public void Decode(ArraySegment<byte> buffer, int offset, int length)
		{
			m_step = (FileTransfertStep)buffer.Array[buffer.Offset + offset];
			int nb = (length - (16 + 16 + 1)) / 4;

			if (nb < 0)
				return;

			byte[] idTmp = new byte[16];

			Buffer.BlockCopy(buffer.Array, buffer.Offset + offset + 1, idTmp, 0, 16);
			m_cid = new Guid(idTmp);

			Buffer.BlockCopy(buffer.Array, buffer.Offset + offset + 1 + 16, idTmp, 0, 16);
			m_gid = new Guid(idTmp);

			m_idx_list = new int[0];

			if (nb > 0)
				m_size = BitConverter.ToInt32(buffer.Array, 16 + 16 + 1 + buffer.Offset + offset);

			if (nb > 1)
			{
				m_idx_list = new int[nb - 1];

				for (int i = 0; i < nb - 1; ++i)
				{
					m_idx_list[i] = BitConverter.ToInt32(buffer.Array, 16 + 16 + 1 + 4 + buffer.Offset + offset + i * 4);
				}
			}
		}



		short INetMessage.MessageId
		{
			get { return (short)MessageId; }
		}

		public int ByteLength
		{
			get
			{
				if (m_idx_list == null)
					throw new ArgumentException("not_initialized");

				// Matches the value Encode returns for the same fields.
				return 16 + 16 + 4 * m_idx_list.Length + 6 /* msg length : 4 + msg id : 1 + ft step : 1*/ + ((m_size > 0) ? 4 : 0);
			}
		}
		#endregion


		public FileTransfertStep Step
		{
			get { return m_step; }
		}

		public int[] Indexes
		{
			get { return m_idx_list; }
		}

		public int FragmentSize
		{
			get { return m_size; }
		}

		public Guid ContentId
		{
			get { return m_cid; }
		}

		public Guid GroupId
		{
			get { return m_gid; }
		}
	}

}
