/*
 * Clears a file's read-only attribute. A missing file is skipped, because IsReadOnly returns false
 * for it.
 */
using System.IO;

namespace DrareNor.Search.Utils
{
	internal static class FileHelper
	{
		public static void SetReadWrite(string filepath)
		{
			if (IsReadOnly(filepath))
			{
				FileAttributes fa = File.GetAttributes(filepath);
				// Masking with the complement clears only ReadOnly and keeps every other attribute
				// bit.
				fa = fa & ~FileAttributes.ReadOnly;
				File.SetAttributes(filepath, fa);
			}
		}

		public static bool IsReadOnly(string filepath)
		{
			return File.Exists(filepath) && (File.GetAttributes(filepath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
		}
	}
}
