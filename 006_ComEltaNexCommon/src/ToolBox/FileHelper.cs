using System;
using System.IO;

namespace Com.EltaNex.Common.ToolBox
{
    [Flags]
    public enum FilesAndDirectoriesOptions
    {
        Files = 1,
        Directories = 2,
        FilesAndDirectories = Files | Directories,
        Recursive = 4,
        SkipReparsePoints = 8,
        OnlyTopLevelDirectory = 16,
        IncludeFiles = 32,
        EmptyDirectories = 64
    }

    /// <summary>
    /// The members of FileHelper that 020's Helper/FileHelper.cs lacks.
    /// </summary>
    public partial class FileHelper
    {
        private const int MAX_DISPLAY_PATH = 60;

        /// <summary>
        /// SecureFileDelete that answers false instead of throwing.
        /// </summary>
        public static bool TrySecureFileDelete(String fPath)
        {
            return TrySecureFileDelete(fPath, false);
        }

        /// <summary>
        /// With setReadWrite, a read-only file is made writable first.
        /// </summary>
        public static bool TrySecureFileDelete(String fPath, bool setReadWrite)
        {
            try
            {
                if (setReadWrite) SetReadWrite(fPath);
                SecureFileDelete(fPath);
                return !File.Exists(fPath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets (hide true) or clears (hide false) the hidden attribute of an existing file.
        /// </summary>
        public static void HideFile(String filepath, bool hide)
        {
            if (hide)
            {
                Hide(filepath);
                return;
            }
            FileInfo fileInfo = new FileInfo(filepath);
            if (fileInfo.Exists && (fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                fileInfo.Attributes &= ~FileAttributes.Hidden;
        }

        /// <summary>
        /// A long path shortened for display: its root, "...", and as much of its end as fits in
        /// 60 characters, cut at a folder separator.
        /// </summary>
        public static String TruncatePath(String path)
        {
            if (path == null || path.Length <= MAX_DISPLAY_PATH) return path;
            String root = Path.GetPathRoot(path) ?? String.Empty;
            String tail = path.Substring(path.Length - (MAX_DISPLAY_PATH - root.Length - 3));
            int sep = tail.IndexOfAny(new char[] { '\\', '/' });
            if (sep > 0) tail = tail.Substring(sep);
            return root + "..." + tail;
        }
    }
}
