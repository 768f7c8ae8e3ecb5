using System;
using System.IO;
using Com.EltaNex.Common.Localization;
namespace Com.EltaNex.Common.XDelta
{
	/// <summary>
	/// The delta engine: the source is cut in blocks of <see cref="BlockSize"/> bytes, indexed by a
	/// rolling checksum in a hash table of prime size; the target is scanned byte by byte, each
	/// block found in the source is extended as far as the bytes match and written as a copy, the
	/// rest as data (GDiff format, see <see cref="GDiffWriter"/>).
	/// </summary>
	public class DeltaService : IDeltaService
	{
		private const int BlockSize = 16;

		public void ComputeDelta(Stream sourceStream, Stream targetStream, Stream output)
		{
			sourceStream.Seek(0, SeekOrigin.Begin);
			byte[] source = ReadAll(sourceStream);
			byte[] target = ReadAll(targetStream);

			int blocks = source.Length / BlockSize;
			int[] table = new int[new Primes().Above(blocks)];
			int a, b;
			// Downwards, so that the first of equal blocks stays in the table.
			for(int k = blocks - 1; k >= 0; --k)
			{
				Checksum(source, k * BlockSize, out a, out b);
				table[Bucket(a, b, table.Length)] = k + 1;
			}

			GDiffWriter writer = new GDiffWriter(output);
			int i = 0;
			Checksum(target, 0, out a, out b);
			while(i + BlockSize <= target.Length)
			{
				int start = (table[Bucket(a, b, table.Length)] - 1) * BlockSize;
				int length = 0;
				if(start >= 0)
				{
					while(start + length < source.Length && i + length < target.Length
							&& source[start + length] == target[i + length])
						++length;
				}
				if(length >= BlockSize)
				{
					writer.AddCopy(start, length);
					i += length;
					Checksum(target, i, out a, out b);
				}
				else
				{
					writer.AddData(target[i]);
					if(i + BlockSize < target.Length)
					{
						a += target[i + BlockSize] - target[i];
						b += a - BlockSize * target[i];
					}
					++i;
				}
			}
			writer.AddData(target, i, target.Length - i);
			writer.Close();
		}

		public void Patch(Stream sourceStream, Stream patchStream, Stream outputStream)
		{
			Run(sourceStream, patchStream, outputStream);
		}

		public long GetResultSizeFromPatch(Stream patchStream)
		{
			return Run(null, patchStream, null);
		}

		/// <summary>
		/// Reads the patch; with no output only sums the lengths of the target's parts.
		/// </summary>
		private static long Run(Stream source, Stream patch, Stream output)
		{
			for(int i = 0; i < GDiffWriter.Magic.Length; ++i)
				if(ReadByte(patch) != GDiffWriter.Magic[i])
					throw new BadPatchException(LocalizedString.Get("invalid_patch_header"));

			long size = 0;
			byte[] buffer = new byte[65536];
			for(;;)
			{
				int cmd = ReadByte(patch);
				if(cmd == 0)
					return size;
				long offset = -1;
				int length;
				if(cmd <= 246)
					length = cmd;
				else if(cmd == 247)
					length = ReadUShort(patch);
				else if(cmd == 248)
					length = ReadInt(patch);
				else if(cmd == 255)
				{
					offset = ((long)ReadInt(patch) << 32) | (uint)ReadInt(patch);
					length = ReadInt(patch);
				}
				else
				{
					offset = cmd <= 251 ? ReadUShort(patch) : ReadInt(patch);
					int kind = (cmd - 249) % 3;
					length = kind == 0 ? ReadByte(patch) : kind == 1 ? ReadUShort(patch) : ReadInt(patch);
				}
				if(length < 0 || offset < -1)
					throw new BadPatchException(LocalizedString.Get("invalid_patch_command"));
				size += length;

				Stream from = patch;
				if(offset >= 0)
				{
					if(output == null)
						continue;
					source.Seek(offset, SeekOrigin.Begin);
					from = source;
				}
				while(length > 0)
				{
					int n = from.Read(buffer, 0, Math.Min(length, buffer.Length));
					if(n <= 0)
						throw new BadPatchException(LocalizedString.Get("patch_does_not_apply"));
					if(output != null)
						output.Write(buffer, 0, n);
					length -= n;
				}
			}
		}

		private static void Checksum(byte[] buf, int offset, out int a, out int b)
		{
			a = b = 0;
			for(int j = 0; j < BlockSize && offset + j < buf.Length; ++j)
			{
				a += buf[offset + j];
				b += (BlockSize - j) * buf[offset + j];
			}
		}

		private static int Bucket(int a, int b, int size)
		{
			return (((b & 0xFFFF) << 16 | (a & 0xFFFF)) & 0x7FFFFFFF) % size;
		}

		private static byte[] ReadAll(Stream s)
		{
			MemoryStream m = new MemoryStream();
			s.CopyTo(m);
			return m.ToArray();
		}

		private static int ReadByte(Stream s)
		{
			int b = s.ReadByte();
			if(b < 0)
				throw new BadPatchException(LocalizedString.Get("unexpected_end_of_patch"));
			return b;
		}

		private static int ReadUShort(Stream s)
		{
			return ReadByte(s) << 8 | ReadByte(s);
		}

		private static int ReadInt(Stream s)
		{
			return ReadUShort(s) << 16 | ReadUShort(s);
		}
	}
}
