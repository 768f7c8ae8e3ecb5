/*
 * Guards and helpers for file-system work: a path check, deletes, attribute changes, listings, a
 * stream-to-file copy and byte-count formatting. The static constructor fixes SystemPath once.
 * IsLegalPath compares each candidate path against SystemPath and against the path's own drive
 * root. The two delete methods, SetReadOnly and SetSecureLastUpdateDate all go through that check
 * before touching anything. The public listing method recurses through itself one level at a time,
 * while SetFilesReadWrite uses a private overload that asks the framework for the whole tree in
 * one call. Sizes and speeds share one unit-picking scheme around a localized byte word.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Security.AccessControl;
using Com.EltaNex.Common.Localization;

namespace Com.EltaNex.Common.ToolBox
{
    /// <summary>
    /// Thrown by SecureDirDelete and SecureFileDelete when IsLegalPath rejects the target, so
    /// nothing is deleted.
    /// </summary>
    public class IllegalPathException : Exception
    {
        public IllegalPathException() : base()
        {
        }
    }
    public partial class FileHelper
    {
        /// <summary>
        /// Case-insensitive prefix that IsLegalPath refuses; assigned only by the static
        /// constructor.
        /// </summary>
        public static readonly String SystemPath;

        static FileHelper()
        {
            SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // Mono off Windows has no system folder: the runtime's own folder stands for it.
            if (SystemPath.Length == 0) SystemPath = Path.GetDirectoryName(typeof(object).Assembly.Location);
            // If the folder is not directly under its drive root, its parent is used instead. With
            // C:\Windows\System32 the root is C:\ but the parent is C:\Windows, so SystemPath
            // becomes C:\Windows; with C:\Windows the parent equals the root and the value stays.
            String path = Directory.GetDirectoryRoot(SystemPath);
            if (String.Compare(path, Path.GetDirectoryName(SystemPath), true) != 0) SystemPath = Path.GetDirectoryName(SystemPath);
        }
        /// <summary>
        /// Returns false for a drive root and for any path starting with SystemPath. Null or empty
        /// input throws ArgumentNullException, with the path text itself passed as the parameter
        /// name.
        /// </summary>
        public static bool IsLegalPath(String path)
        {
            if (String.IsNullOrEmpty(path)) throw new ArgumentNullException(path);
            // Relative input is resolved against the current directory first; a rooted path is
            // compared as written, without normalization.
            if (!Path.IsPathRooted(path)) path = Path.GetFullPath(path);
            return ((path != Path.GetPathRoot(path)) && (!path.StartsWith(SystemPath, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// False for a missing path; File.Exists is also false for a directory, so directories
        /// never count as read-only here.
        /// </summary>
        public static bool IsReadOnly(String filepath)
        {
            return (File.Exists(filepath) && (File.GetAttributes(filepath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
        }

        /// <summary>
        /// Checks the directory itself, so deleting a drive root or anything under SystemPath
        /// throws; a directory that does not exist is skipped silently. With recursively false,
        /// Directory.Delete throws on a non-empty directory.
        /// </summary>
        public static void SecureDirDelete(String dPath, bool recursively)
        {
            if (!IsLegalPath(dPath))
            {
                throw new IllegalPathException();
            }
            if (Directory.Exists(dPath)) Directory.Delete(dPath, recursively);
        }

        /// <summary>
        /// Checks the parent directory, not the file: C:\a.txt has parent C:\, which is a root, so
        /// it throws. A bare file name has an empty parent, which makes IsLegalPath throw
        /// ArgumentNullException.
        /// </summary>
        public static void SecureFileDelete(String fPath)
        {
            if (!IsLegalPath(Path.GetDirectoryName(fPath)))
            {
                throw new IllegalPathException();
            }
            if (File.Exists(fPath)) File.Delete(fPath);
        }

        /// <summary>
        /// Probes whether the file can be opened right now; a missing file counts as usable.
        /// </summary>
        public static bool IsFileSafe(String path)
        {
            if (!File.Exists(path)) return true;
            FileStream fileStream = null;
            try
            {
                // A read-only file is opened for reading only, because asking for write access
                // would fail on the attribute alone. Other files get the constructor's default
                // read-write access.
                if (FileHelper.IsReadOnly(path))
                    fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
                else
                    fileStream = new FileStream(path, FileMode.Open);

                return true;
            }
            catch (IOException)
            {
                // Sharing conflicts and access denials mean the file is not usable; any other
                // exception propagates to the caller.
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            finally
            {
                // Closes the probe handle so the check itself leaves no lock behind.
                if (fileStream != null) fileStream.Dispose();
            }
        }

        /// <summary>
        /// Silently does nothing for an empty path, a missing file, or a file whose folder fails
        /// IsLegalPath, such as a file directly in a drive root.
        /// </summary>
        public static void SetReadOnly(String filepath)
        {
            if (String.IsNullOrEmpty(filepath) || !File.Exists(filepath) || !IsLegalPath(Path.GetDirectoryName(filepath)))
            {
                return;
            }
            FileAttributes attr = File.GetAttributes(filepath);
            File.SetAttributes(filepath, attr | FileAttributes.ReadOnly);
        }
        /// <summary>
        /// Clears only the read-only bit and keeps every other attribute; no legality check is
        /// made, and a missing or already writable file is left alone.
        /// </summary>
        public static void SetReadWrite(String filepath)
        {
            if (File.Exists(filepath))
            {
                if (!IsReadOnly(filepath)) return;
                FileAttributes attr = File.GetAttributes(filepath);
                attr &= ~FileAttributes.ReadOnly;
                File.SetAttributes(filepath, attr);
            }
        }


        /// <summary>
        /// Collects paths from every entry in paths according to options; entries that are neither
        /// an existing file nor an existing directory are skipped. For a directory the output order
        /// is the directory itself when a flag allows it, then its direct files, then the recursive
        /// result for each subdirectory.
        /// </summary>
        public static IList<String> GetFilesAndDirectories(IList<String> paths, bool includeSubDirectory, FilesAndDirectoriesOptions options)
        {
            List<String> filesList = new List<string>();
            String[] files;
            String[] dirs;
            foreach (String path in paths)
            {
                if (File.Exists(path) && (options & FilesAndDirectoriesOptions.Files) == FilesAndDirectoriesOptions.Files)
                {
                    filesList.Add(path);
                }
                if (Directory.Exists(path))
                {
                    // A directory is listed when Directories or OnlyTopLevelDirectory is set, or,
                    // with EmptyDirectories alone, only when it has no entries at all.
                    if ((options & FilesAndDirectoriesOptions.Directories) ==
                        FilesAndDirectoriesOptions.Directories
                        || (options & FilesAndDirectoriesOptions.OnlyTopLevelDirectory) == FilesAndDirectoriesOptions.OnlyTopLevelDirectory
                        || ((options & FilesAndDirectoriesOptions.EmptyDirectories) == FilesAndDirectoriesOptions.EmptyDirectories
                            && Directory.GetFileSystemEntries(path).Length == 0)) filesList.Add(path);
                    // OnlyTopLevelDirectory lists the directory but never its files or
                    // subdirectories.
                    if ((options & FilesAndDirectoriesOptions.OnlyTopLevelDirectory) == FilesAndDirectoriesOptions.OnlyTopLevelDirectory) continue;
                    // A reparse-point directory may already have been added above; this only stops
                    // its contents from being listed or followed.
                    if ((options & FilesAndDirectoriesOptions.SkipReparsePoints) == FilesAndDirectoriesOptions.SkipReparsePoints
                        && (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) continue;
                    if ((options & FilesAndDirectoriesOptions.Files) == FilesAndDirectoriesOptions.Files)
                    {
                        files = Directory.GetFiles(path);
                        filesList.AddRange(files);
                    }
                    if (includeSubDirectory)
                    {
                        dirs = Directory.GetDirectories(path);
                        // Recursion goes through this same method, so every level applies the same
                        // flags, including the empty-directory test.
                        filesList.AddRange(GetFilesAndDirectories(dirs, includeSubDirectory, options));
                    }
                }
            }
            return filesList;
        }

        /// <summary>
        /// Clears the read-only bit on entries found at any depth below dirpath, or on dirpath
        /// itself when it is a file.
        /// </summary>
        public static void SetFilesReadWrite(String dirpath)
        {
            IList<String> files = GetFilesAndDirectories(dirpath, true, FilesAndDirectoriesOptions.Files | FilesAndDirectoriesOptions.Directories);
            FileAttributes attr;
            foreach (String file in files)
            {
                if (IsReadOnly(file))
                {
                    attr = File.GetAttributes(file);
                    // XOR clears the bit here because it runs only after IsReadOnly reported the
                    // bit set.
                    File.SetAttributes(file, attr ^ FileAttributes.ReadOnly);
                }
            }
        }

        /// <summary>
        /// Returns an empty list for null or a nonexistent path, and a one-item list for a file.
        /// For a directory, the directory itself is never included: its files come first, then its
        /// subdirectories, at all depths or only the top level. Only the Files and Directories
        /// flags are read.
        /// </summary>
        private static IList<String> GetFilesAndDirectories(String path, bool includeSubDirectory, FilesAndDirectoriesOptions options)
        {
            List<String> filesList = new List<String>();
            if (path != null)
            {
                if (File.Exists(path)) filesList.Add(path);
                else if (Directory.Exists(path))
                {
                    if (includeSubDirectory)
                    {
                        if ((options & FilesAndDirectoriesOptions.Files) ==
                            FilesAndDirectoriesOptions.Files) filesList.AddRange(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
                        if ((options & FilesAndDirectoriesOptions.Directories) ==
                            FilesAndDirectoriesOptions.Directories) filesList.AddRange(Directory.GetDirectories(path, "*", SearchOption.AllDirectories));

                    }
                    else
                    {
                        if ((options & FilesAndDirectoriesOptions.Files) ==
                           FilesAndDirectoriesOptions.Files) filesList.AddRange(Directory.GetFiles(path, "*"));
                        if ((options & FilesAndDirectoriesOptions.Directories) ==
                            FilesAndDirectoriesOptions.Directories) filesList.AddRange(Directory.GetDirectories(path, "*"));

                    }
                }
            }
            return filesList;
        }

        /// <summary>
        /// Adds Hidden to an existing file and keeps its other attributes; FileInfo.Exists is false
        /// for a missing path, so that case is ignored.
        /// </summary>
        public static void Hide(String filepath)
        {
            FileInfo fileInfo = new FileInfo(filepath);
            if (fileInfo.Exists && ((fileInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden))
                fileInfo.Attributes |= FileAttributes.Hidden;

        }

        /// <summary>
        /// Writes everything from the current position of input to its end into path, creating or
        /// truncating the file, in 32 KB chunks until Read returns 0. The output stream is disposed
        /// even on failure; input is left open for the caller.
        /// </summary>
        public static void CopyStreamToFile(Stream input, String path)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                int read;
                byte[] buffer = new byte[1024 * 32];
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, read);
                }

            }
            finally
            {
                if (stream != null) stream.Dispose();
            }

        }

        /// <summary>
        /// Integer division picks the largest unit with a whole count, then Math.Round on the exact
        /// quotient gives the figure, which is placed before the unit letter and the localized byte
        /// word. For 1,500,000 bytes, 1,500,000/1024/1024 is 1, so 1.43 is rounded and the result
        /// is "1 M" plus the word. Math.Round rounds halves to even, so 2,560 bytes (2.5 K) shows
        /// as 2 K. Values below 1024, zero and negatives are shown as raw bytes.
        /// </summary>
        public static String GetSizeUFDisplay(Int64 size)
        {
            String transStr = LocalizedString.Get("Size.Byte");
            if (size / 1024 / 1024 / 1024 > 0)
                return Math.Round((double)size / 1024 / 1024 / 1024) + " G" + transStr;
            else if (size / 1024 / 1024 > 0)
                return Math.Round((double)size / 1024 / 1024) + " M" + transStr;
            else if (size / 1024 > 0)
                return Math.Round((double)size / 1024) + " K" + transStr;
            else
                return size + " " + transStr;
        }

        /// <summary>
        /// Same scheme as GetSizeUFDisplay with "/s" appended: 3,000 per second gives 2.93, rounded
        /// to "3 K" plus the word and "/s".
        /// </summary>
        public static String GetSpeedUFDisplay(Int64 speed)
        {
            String transStr = LocalizedString.Get("Size.Byte");
            if (speed / 1024 / 1024 / 1024 > 0)
                return Math.Round((double)speed / 1024 / 1024 / 1024) + " G" + transStr + "/s";
            else if (speed / 1024 / 1024 > 0)
                return Math.Round((double)speed / 1024 / 1024) + " M" + transStr + "/s";
            else if (speed / 1024 > 0)
                return Math.Round((double)speed / 1024) + " K" + transStr + "/s";
            else
                return speed + " " + transStr + "/s";
        }

        /// <summary>
        /// Sets creation, last-access and last-write times to the same value through the UTC
        /// setters. Nothing happens for a missing file or one whose folder fails IsLegalPath. Every
        /// exception, including ArgumentNullException from IsLegalPath, is swallowed, so callers
        /// get no sign of failure.
        /// </summary>
        public static void SetSecureLastUpdateDate(String path, DateTime date)
        {

            try
            {
                if (File.Exists(path) &&
                       IsLegalPath(Path.GetDirectoryName(path)))
                {

                    File.SetCreationTimeUtc(path, date);
                    File.SetLastAccessTimeUtc(path, date);
                    File.SetLastWriteTimeUtc(path, date);
                }
            }
            catch { }
        }

    }
}
