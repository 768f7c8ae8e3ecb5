/*
 * Defines the FileMessage frame, which carries a content id, a group id, an int step taken from
 * FileMessageSteps and an opaque payload. The payload is either a bencoded dictionary built from a
 * property map or raw bytes supplied by the caller. Encode writes a 4-byte big-endian length, the
 * id byte, both Guids, the step and the payload; Decode reads the same layout starting just after
 * the id byte. BEncodedData parses the payload back into a dictionary when it is read.
 */
using System;
using MonoTorrent.BEncoding;
using System.Collections.Generic;
using Com.DrareNor.Network.Message;

namespace Com.EltaNex.Common.FileTransfer.Message
{
	/// <summary>
	/// The numeric values travel as the 4-byte step, so both peers must agree on them.
	/// </summary>
	internal enum FileMessageSteps : int
	{
		NewVersionInfo = 0,
		AskForSimpleFileTransfer = 1,
		AskFileInfo = 2,
		SimpleFileReceived = 3,
	}



	public class FileMessage  : INetMessage
	{
		public const byte MessageId = 0x7E; // FDecimal: 126

		Guid m_id = Guid.Empty;
		Guid m_gid = Guid.Empty;
		int m_step = 0;
		byte[] m_buffer = null;


		public FileMessage() { }


		/// <summary>
		/// Empty ids throw. int and long values become BEncodedNumber and byte[] values become
		/// Base64 strings; anything else is sent as ToString(), which is how a Guid "brid" becomes
		/// text that the handler parses back, and a null value throws there.
		/// </summary>
		public FileMessage(Guid cid, Guid gid, int step, Dictionary<string, object> props)
		{
			if (cid == Guid.Empty || gid == Guid.Empty)
				throw new ArgumentException();

			m_id = cid;
			m_gid = gid;
			m_step = step;

			BEncodedDictionary dic = new BEncodedDictionary();
			if (props != null)
				foreach (var p in props)
					if (p.Value is int || p.Value is long)
						dic.Add(new BEncodedString(p.Key), new BEncodedNumber(Convert.ToInt64(p.Value)));
					else if (p.Value is byte[])
						dic.Add(new BEncodedString(p.Key), Convert.ToBase64String((byte[])p.Value));
					else
						dic.Add(new BEncodedString(p.Key), p.Value.ToString());

			m_buffer = dic.Encode();
		}


		/// <summary>
		/// The array is stored as given, not copied; empty ids or null data throw
		/// ArgumentException.
		/// </summary>
		public FileMessage(Guid cid, Guid gid, int step, byte[] data)
		{
			if (cid == Guid.Empty || gid == Guid.Empty || data == null)
				throw new ArgumentException();

			m_id = cid;
			m_gid = gid;
			m_step = step;
			m_buffer = data;
		}


		#region INetMessage Members
		public int Encode(byte[] buffer, int offset)
		{
			if (m_buffer == null)
				throw new IndexOutOfRangeException();

			// len counts every byte after the length prefix: 32 for the Guids, 4 for the step, the
			// payload and 1 for the id byte. A 100-byte payload gives 137, and the method returns
			// 141.
			int len = 16 + 16 + 4 + m_buffer.Length + 1;

			// Only the length is converted to network byte order; the step below uses
			// BitConverter's host order.
			Buffer.BlockCopy(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(len)), 0, buffer, offset, 4);
			buffer[offset + 4] = MessageId;
			Buffer.BlockCopy(m_id.ToByteArray(), 0, buffer, offset + 5, 16);
			Buffer.BlockCopy(m_gid.ToByteArray(), 0, buffer, offset + 5 + 16, 16);
			Buffer.BlockCopy(BitConverter.GetBytes(m_step), 0, buffer, offset + 5 + 16 + 16, 4);

			Buffer.BlockCopy(m_buffer, 0, buffer, offset + 5 + 16 + 16 + 4, m_buffer.Length);

			return len + 4;
		}

		/// <summary>
		/// Same layout as the array overload, with every position shifted by buffer.Offset.
		/// </summary>
		public int Encode(ArraySegment<byte> buffer, int offset)
		{
			if (m_buffer == null)
				throw new IndexOutOfRangeException();

			int len = 16 + 16 + 4 + m_buffer.Length + 1;

			Buffer.BlockCopy(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(len)), 0, buffer.Array, buffer.Offset + offset, 4);
			buffer.Array[buffer.Offset + (offset + 4)] = MessageId;
			Buffer.BlockCopy(m_id.ToByteArray(), 0, buffer.Array, buffer.Offset + (offset + 5), 16);
			Buffer.BlockCopy(m_gid.ToByteArray(), 0, buffer.Array, buffer.Offset + (offset + 5 + 16), 16);
			Buffer.BlockCopy(BitConverter.GetBytes(m_step), 0, buffer.Array, buffer.Offset + (offset + 5 + 16 + 16), 4);

			Buffer.BlockCopy(m_buffer, 0, buffer.Array, buffer.Offset + (offset + 5 + 16 + 16 + 4), m_buffer.Length);

			return len + 4;
		}


		/// <summary>
		/// offset points just past the id byte, and the payload is whatever follows the 36 header
		/// bytes; for example a length of 136 yields 100 payload bytes. A length below 36 makes the
		/// array size negative and throws.
		/// </summary>
		public void Decode(byte[] buffer, int offset, int length)
		{
			byte[] idTmp = new byte[16];

			Array.Copy(buffer, offset, idTmp, 0, 16);
			m_id = new Guid(idTmp);

			Array.Copy(buffer, offset + 16, idTmp, 0, 16);
			m_gid = new Guid(idTmp);

			m_step = BitConverter.ToInt32(buffer, offset + 16 + 16);

			m_buffer = new byte[length - 16 - 16 - 4];
			Array.Copy(buffer, offset + 16 + 16 + 4, m_buffer, 0, m_buffer.Length);
		}

		public void Decode(ArraySegment<byte> buffer, int offset, int length)
		{
			byte[] idTmp = new byte[16];

			Array.Copy(buffer.Array, buffer.Offset + offset, idTmp, 0, 16);
			m_id = new Guid(idTmp);

			Array.Copy(buffer.Array, buffer.Offset + (offset + 16), idTmp, 0, 16);
			m_gid = new Guid(idTmp);

			m_step = BitConverter.ToInt32(buffer.Array, buffer.Offset + (offset + 16 + 16));

			m_buffer = new byte[length - 16 - 16 - 4];
			Array.Copy(buffer.Array, buffer.Offset + (offset + 16 + 16 + 4), m_buffer, 0, m_buffer.Length);
		}


		short INetMessage.MessageId
		{
			get { return MessageId; }
		}

		/// <summary>
		/// Equals the value Encode returns; it throws if the payload has not been set.
		/// </summary>
		public int ByteLength
		{
			get { return 16 + 16 + 4 + m_buffer.Length + 5 /* msg length : 4 + msg id : 1*/; }
		}
		#endregion






		public Guid ContentId
		{
			get { return m_id; }
		}

		public Guid GroupId
		{
			get { return m_gid; }
		}

		public byte[] RawData
		{
			get { return m_buffer; }
		}

		/// <summary>
		/// Parses the payload again on every read and returns null if the payload is not a
		/// dictionary.
		/// </summary>
		public BEncodedDictionary BEncodedData
		{
			get
			{
				if (m_buffer == null)
					throw new Exception("not_init");

				return BEncode.Decode(m_buffer) as BEncodedDictionary;
			}
		}

		public int Step
		{
			get { return m_step; }
		}


        
	}

}
