using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32.SafeHandles;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// What FileHelper.GetFilesAndDirectories lists: files, directories, or both; the given
    /// directories only, without their content (OnlyTopLevelDirectory); files and the directories
    /// that hold nothing (EmptyDirectories). SkipReparsePoints does not enter junctions and links.
    /// </summary>
    [Flags]
    public enum FilesAndDirectoriesOptions
    {
        Files = 1,
        Directories = 2,
        FilesAndDirectories = Files | Directories,
        Recursive = FilesAndDirectories,
        IncludeFiles = Files,
        SkipReparsePoints = 4,
        OnlyTopLevelDirectory = 8,
        EmptyDirectories = 16 | Files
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

        /// <summary>
        /// A zip at zipPath holding the files of paths, each stamped with the date of the same
        /// rank in dates. An entry is "file|folder inside the zip" (see AddZipFile).
        /// </summary>
        public static void CreateZipFile(IList<String> paths, IList<DateTime> dates, String zipPath)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
            {
                zip.SetLevel(9);
                for (int i = 0; i < paths.Count; i++) AddZipFile(zip, paths[i], dates[i]);
                zip.Finish();
            }
        }

        /// <summary>
        /// Adds one file to the zip. entry is "file" or "file|folder", the folder being where the
        /// file goes inside the zip ("/Group/Sub" or "Group\Sub").
        /// </summary>
        public static void AddZipFile(ZipOutputStream zip, String entry, DateTime date)
        {
            String[] parts = entry.Split('|');
            String name = Path.GetFileName(parts[0]);
            if (parts.Length > 1 && parts[1].Trim('/', '\\').Length > 0) name = parts[1].Trim('/', '\\') + "/" + name;
            ZipEntry ze = new ZipEntry(ZipEntry.CleanName(name));
            ze.DateTime = date;
            zip.PutNextEntry(ze);
            using (FileStream fs = new FileStream(parts[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                byte[] buffer = new byte[1024 * 32];
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0) zip.Write(buffer, 0, read);
            }
            zip.CloseEntry();
        }

        public static String LoadURL(String url)
        {
            return LoadURL(url, String.Empty, String.Empty);
        }

        /// <summary>
        /// The text at url; the credentials are sent only when a user is given.
        /// </summary>
        public static String LoadURL(String url, String user, String password)
        {
            using (WebClient wc = new WebClient())
            {
                if (!String.IsNullOrEmpty(user)) wc.Credentials = new NetworkCredential(user, password);
                return wc.DownloadString(url);
            }
        }

        private const uint FSCTL_SET_COMPRESSION = 0x9C040;
        private const short COMPRESSION_FORMAT_DEFAULT = 1;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(String name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle device, uint code, ref short inBuffer, int inSize, IntPtr outBuffer, int outSize, out int returned, IntPtr overlapped);

        /// <summary>
        /// Sets NTFS compression on a folder, so the files made in it are compressed. A folder
        /// that cannot be opened is left as it is.
        /// </summary>
        public static void CompressFolder(String path)
        {
            // GENERIC_READ | GENERIC_WRITE, share read/write, OPEN_EXISTING, FILE_FLAG_BACKUP_SEMANTICS (a folder)
            using (SafeFileHandle h = CreateFile(path, 0xC0000000, 3, IntPtr.Zero, 3, 0x02000000, IntPtr.Zero))
            {
                if (h.IsInvalid) return;
                short format = COMPRESSION_FORMAT_DEFAULT;
                int returned;
                DeviceIoControl(h, FSCTL_SET_COMPRESSION, ref format, sizeof(short), IntPtr.Zero, 0, out returned, IntPtr.Zero);
            }
        }
    }
}
