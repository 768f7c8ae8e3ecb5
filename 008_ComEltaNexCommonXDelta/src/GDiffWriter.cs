using System.IO;
namespace Com.EltaNex.Common.XDelta
{
	/// <summary>
	/// Writes patch commands in the GDiff format: a 5-byte header (D1 FF D1 FF 04), then
	/// commands, big-endian. 1..246: that many data bytes follow; 247/248: ushort/int length then
	/// data; 249..254: copy with ushort/int offset and ubyte/ushort/int length; 255: long offset,
	/// int length; 0: end.
	/// </summary>
	class GDiffWriter : IDiffWriter
	{
		internal static readonly byte[] Magic = { 0xD1, 0xFF, 0xD1, 0xFF, 0x04 };

		private readonly BinaryWriter m_output;
		private readonly MemoryStream m_data = new MemoryStream();

		public GDiffWriter(Stream output)
		{
			m_output = new BinaryWriter(output);
			m_output.Write(Magic);
		}

		public void AddData(byte b)
		{
			m_data.WriteByte(b);
		}

		public void AddData(byte[] b, int offset, int length)
		{
			m_data.Write(b, offset, length);
		}

		public void AddData(Stream s)
		{
			s.CopyTo(m_data);
		}

		public void AddCopy(int offset, int length)
		{
			WriteData();
			if(offset <= ushort.MaxValue)
			{
				if(length <= byte.MaxValue)
				{
					m_output.Write((byte)249); WriteUShort(offset); m_output.Write((byte)length);
				}
				else if(length <= ushort.MaxValue)
				{
					m_output.Write((byte)250); WriteUShort(offset); WriteUShort(length);
				}
				else
				{
					m_output.Write((byte)251); WriteUShort(offset); WriteInt(length);
				}
			}
			else if(length <= byte.MaxValue)
			{
				m_output.Write((byte)252); WriteInt(offset); m_output.Write((byte)length);
			}
			else if(length <= ushort.MaxValue)
			{
				m_output.Write((byte)253); WriteInt(offset); WriteUShort(length);
			}
			else
			{
				m_output.Write((byte)254); WriteInt(offset); WriteInt(length);
			}
		}

		public void Flush()
		{
			WriteData();
			m_output.Flush();
		}

		/// <summary>
		/// Ends the patch. The underlying stream stays open: its owner still reads its length and
		/// signature.
		/// </summary>
		public void Close()
		{
			WriteData();
			m_output.Write((byte)0);
			m_output.Flush();
		}

		private void WriteData()
		{
			int length = (int)m_data.Length;
			if(length == 0)
				return;
			if(length <= 246)
				m_output.Write((byte)length);
			else if(length <= ushort.MaxValue)
			{
				m_output.Write((byte)247); WriteUShort(length);
			}
			else
			{
				m_output.Write((byte)248); WriteInt(length);
			}
			m_output.Write(m_data.GetBuffer(), 0, length);
			m_data.SetLength(0);
		}

		private void WriteUShort(int v)
		{
			m_output.Write((byte)(v >> 8)); m_output.Write((byte)v);
		}

		private void WriteInt(int v)
		{
			WriteUShort(v >> 16); WriteUShort(v & 0xFFFF);
		}
	}
}
