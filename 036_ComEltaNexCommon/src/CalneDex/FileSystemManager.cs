#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.ToolBox;
using Microsoft.Win32.SafeHandles;
using File=System.IO.File;

#endregion

namespace Com.EltaNex.Common.CalneDex
{
    /// <summary>
    /// Provides services to deal with FS Object
    /// </summary>
    public class FileSystemManager
    {
        #region Lock
        /// <summary>
        /// Locking IDocument operations
        /// </summary>
        static readonly object myLock = new object();
        #endregion

        #region File Hepers

        /// <summary>
        /// Remove the object from file system if it exists
        /// </summary>
        /// <param name="obj"></param>
        public static void DeleteFromFS(IFSObject obj)
        {
            // A null object is ignored; any type other than document, release or folder is only
            // traced, never deleted.
            if (obj == null) return;
            if (obj is IDocument)
                DeleteFromFS((IDocument)obj);
            else if (obj is IRelease)
                DeleteFromFS((IRelease)obj);
            else if (obj is IFolder)
                DeleteFromFS((IFolder)obj);
            else Debug.WriteLine(" !> FSDelete of '"+obj.GetType().FullName+"' not supported");
        }

        /// <summary>
        /// Remove the object from file system if it exists
        /// </summary>
        /// <param name="r"></param>
        public static void DeleteFromFS(IRelease r)
        {
            // Delete failures are traced, not thrown, so callers carry on when a file is locked or
            // already gone.
            Assert.IsValid(r, "invalid_release");
            string path = r.FullPath;
            if(string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try
            {
                #region Secure remove on path to release
                // The read-only attribute is cleared first, because saved releases may be marked
                // read-only and a delete would fail on them.
                if(FileHelper.IsReadOnly(path)) FileHelper.SetReadWrite(path);
                FileHelper.SecureFileDelete(path);
                #endregion
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Cannot delete release: {0}", ex));
            }
        }

        /// <summary>
        /// Remove the object from file system if it exists
        /// </summary>
        /// <param name="d"></param>
        public static void DeleteFromFS(IDocument d)
        {
            Assert.IsValid(d, "invalid_doc");
            string path = d.FullPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
            try
            {
                // Only documents stored inside an SE folder are removed from disk; a document file
                // kept elsewhere is left untouched.
                if (d.IsInSEFolder())
                    #region Secure remove on path to document
                {
                    if (FileHelper.IsReadOnly(path)) FileHelper.SetReadWrite(path);
                    FileHelper.SecureFileDelete(path);
                }
                #endregion
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("!> Cannot delete [{0}]/{1} :\n {2}", d.Id, d.Name, ex));
            }
        }

        /// <summary>
        /// Remove the object from file system if it exists
        /// </summary>
        /// <param name="f"></param>
        public static void DeleteFromFS(IFolder f)
        {
            Assert.IsValid(f, "invalid_folder");
            string path = f.FullPath;
            // Unlike the file overloads, an empty path is not rejected here, so an empty string
            // reaches Directory.Exists, which returns false.
            if (path == null || !Directory.Exists(path)) return;
            try
            {
                #region Security, Folder are not delete manually, administrator do the job

                //We must find all the document in all possible version, and remove them first...
                string[] allFiles = Directory.GetFiles(path,
                                     "*.*",
                                     SearchOption.AllDirectories);

                // Files are removed one by one before the directory so that a single failing file
                // is traced and skipped instead of aborting the whole delete.
                if (allFiles != null && allFiles.Length > 0)
                    for (int i = 0; i < allFiles.Length; i++)
                    {
                        try
                        {
                            // Only files whose path starts with the folder path are deleted.
                            if (string.IsNullOrEmpty(path) || !allFiles[i].StartsWith(path)) continue;
                            if (!FileHelper.TrySecureFileDelete(allFiles[i], true))
                                Trace.WriteLine(string.Format("File delete failed : {0}", allFiles[i]));
                        }
                        catch(Exception subex)
                        {
                            Trace.WriteLine(string.Format("File delete failed: {0}", subex.Message));
                        }
                    }

                // After the file pass the directory tree itself is removed; any file that survived
                // may make this throw, which is traced below.
                FileHelper.SecureDirDelete(path, true);
                #endregion
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Cannot delete folder: {0}", ex));
            }
        }

        /// <summary>
        /// Check a document before moving it on the file system.
        /// Only traces when the file exists on disk.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="to"></param>
        public static bool MoveDocumentTo(IDocument d, IFolder to)
        {
            // A null document is not checked and will throw here.
            string path = d.FullPath;
            if (path == null) return true;

            if (File.Exists(path))
            {
                Trace.WriteLine(string.Format("move a document existing on disk !!! ({0} on {1})", d.Id, path));
            }
            // No file is moved; the method always returns true and only traces when the file is on
            // disk.
            return true;
        }

        /// <summary>
        /// Check a document before renaming it on the file system.
        /// Only traces when the file exists on disk.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="newName"></param>
        public static bool RenameDocumentTo(IDocument d, string newName)
        {
            string path = d.FullPath;
            if (path == null) return true;

            if (File.Exists(path))
            {
                Trace.WriteLine(string.Format("rename a document existing on disk !!! ({0} on {1})", d.Id, path));
            }
            // No file is renamed; the method always returns true and only traces when the file is
            // on disk.
            return true;
        }


        /// <summary>
        /// Rename a folder on the file system.
        /// If the folder don't exists, it is created under the new name.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="newName"></param>
        public static bool RenameFolderTo(IFolder f, string newName)
        {
            string path = f.FullPath;
            if (path == null) return true;

            // The new name stays in the same parent directory; for a folder "C:\v\a" and newName
            // "b", newPath is "C:\v\b".
            string newPath = Path.Combine(Path.GetDirectoryName(path), newName);
            // When the target already exists, the contents are merged into it through MoveFolderTo
            // instead of Directory.Move, which would throw on an existing destination.
            if (Directory.Exists(newPath))
            {
                if (Directory.Exists(path))
                {
                    MoveFolderTo(f, newPath);
                }
                return true;
            }

            // create a new folder
            if (!Directory.Exists(path))
            {
                // A folder missing on disk is simply created under its new name, so the catalogue
                // and the disk agree afterwards.
                Directory.CreateDirectory(newPath);
                return true;
            }

            // move it
            Directory.Move(path, newPath);
            return true;
        }

        /// <summary>
        /// Move a folder on dir.
        /// Move root and his subfolders if root to move is refered to SE, 
        /// if'nt we move folder and all his children SE.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static bool MoveFolderTo(IFolder f, string to)
        {
            if (f == null) return false;

            string path = f.FullPath;
            if (path == null) return true;
            if (string.IsNullOrEmpty(to)) return false;

            // A non-group folder is handled only if it is not early and its parents exist on disk;
            // a group folder only if its group is not early.
            if ((f.Id != f.GroupId && !f.IsEarly && CheckAndCreateFolderOnFS(f))
                ||
                (f.Id == f.GroupId && !f.Group.IsEarly))
            {
                // If it is a group, we just want just to move it and his subfolders, we don't move his children documents
                // move subfolders
                if (!Directory.Exists(to))
                    Directory.CreateDirectory(to);

                // Subfolders are moved first and recursively, each into to\name, so the tree keeps
                // its shape.
                foreach (IFolder subf in f.Folders)
                    if (Directory.Exists(subf.FullPath))
                        MoveFolderTo(subf, Path.Combine(to, subf.Name));

                // Move document which aren't in SE
                List<IDocument> dl = new List<IDocument>();

                // Only documents not inside an SE folder are physically moved, and never over an
                // existing file of the same name at the target.
                Folder.m_manager.GetDocuments(null, dl, f.Id, false);

                foreach (IDocument d in dl)
                    if (!d.IsInSEFolder() && File.Exists(d.FullPath) && !File.Exists(Path.Combine(to, d.Name)))
                    {
                        File.Move(d.FullPath, Path.Combine(to, d.Name));
                    }

                // If folder is empty, it will have no interest in keeping it
                if (Directory.GetFiles(path).Length == 0 && Directory.GetDirectories(path).Length == 0)
                {
                    // The source directory is removed only when nothing is left in it, so unmoved
                    // files are never lost.
                    FileHelper.SecureDirDelete(path, false);
                }
            }
            // This overload always returns false, even when the move succeeded; callers cannot use
            // the result to detect success.
            return false;
        }

        /// <summary>
        /// Move a folder on the FS
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static bool MoveFolderTo(IFolder from, IFolder to)
        {
            if (from == null || to == null) return false;
            if (from.FullPath == null) return true;
            if (to.FullPath == null) return false;

            string peerPart = to.FullPath;
            // The source is from.FullPath combined with the target's name, so only a subdirectory
            // of "from" named like "to" is moved.
            string part = Path.Combine(from.FullPath, to.Name);
            if (Directory.Exists(part))
                Directory.Move(part, peerPart);
 
            return true;
        }
        #endregion

        #region Save

        /// <summary>
        /// Save the document object toFile.
        /// Do nothing if the object doesn't have any data for 
        /// the document.
        /// </summary>
        /// <param name="d"></param>
        public static void SaveDocOnFS(IDocument d, Stream c, bool setReadOnly)
        {
            Assert.IsValid(d, "doc");            
            // A null stream throws here before any check.
            Assert.True(c.CanRead, "cannot_read_str");

            // The folder chain must exist on disk before the file can be created; if it cannot,
            // nothing is written and no error is raised.
            if (!CheckAndCreateFolderOnFS(d.Folder, d.Id)) return;

            #region Verify permission on document to save it

            if(!PermissionManager.GetPermission(d.Id, SEObjectTypes.Document, Data.PeerId)
                    .hasPerm(RightEnum.READ))
            {
                Trace.WriteLine(" > Don't save because so Read Right for doc " + d.Id);
                throw new UnauthorizedAccessException();
            }
            #endregion

            // An existing file is never overwritten; the caller must delete it first.
            if (File.Exists(d.FullPath)) 
                throw new Exception("file_already_exists");
            // The stream position is remembered and restored in finally, so the caller's stream is
            // left where it was even if writing fails.
            long save = c.Position;

            try
            {
                // write all the file
                using (FileStream fsRead = new FileStream(d.FullPath,
                                                    FileMode.Create,
                                                    FileAccess.Write, FileShare.None))
                {
                    c.Seek(0, SeekOrigin.Begin);

                    byte[] cache = new byte[8192];
                    int length = 0;

                    // The loop runs while full 8192-byte buffers are read; a shorter read ends it
                    // and is written once after, e.g. 20000 bytes give 8192, 8192, then 3616.
                    while ((length = c.Read(cache, 0, cache.Length)) == cache.Length)
                    {
                        fsRead.Write(cache, 0, length);
                    }

                    // write the last part
                    if (length > 0) fsRead.Write(cache, 0, length);
                    fsRead.Close();
                }
            }
            finally
            {
                c.Seek(save, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Save the document object toFile.
        /// Do nothing if the object doesn't have any data for 
        /// the document.
        /// </summary>
        /// <param name="d"></param>
        public static void SaveLatestReleaseOnFS(IDocument d, string path, bool setReadOnly)
        {
            Assert.IsValid(d, "document");

            if (!CheckAndCreateFolderOnFS(d.Folder, d.Id)) return;

            #region Verify permission on document to save it

            if (!PermissionManager.GetPermission(d.Id, SEObjectTypes.Document, Data.PeerId)
                    .hasPerm(RightEnum.READ))
            {
                Trace.WriteLine(" > Don't save because no Read Right for doc " + d.Id);
                throw new UnauthorizedAccessException();
            }
            #endregion

            // An early document, or one whose validated release is early, has no stable content to
            // save.
            if (d.IsEarly || (d.Release.ReleaseValidateId != Guid.Empty && d.Release.ReleaseValidated.IsEarly))
            {
                throw new InvalidOperationException("Message.InvalidVersion");
            }

            // Lock read/write operation on document ...
            Document dr = d as Document;
            if (dr == null) throw new InvalidOperationException("Message.InvalidDocumentObject");

            // Locking the document keeps the completeness check and the write together against
            // other saves of the same document.
            lock (dr)
            {
                #region Check Integrity
                // avoid releasing an unknown state
                if (!VersionManager.IsComplete(dr))
                {
                    Console.WriteLine("(!)> Try to complete it");

                    // An incomplete document is written only if its release reports complete and
                    // TryComplete succeeds; otherwise an unknown state would be saved.
                    if (d.Release == null || d.Release.IsComplete != true ||
                        !VersionManager.TryComplete(null, dr, null))
                        throw new InvalidOperationException("Message.InvalidVersion");
                }
                #endregion

                // Unlock file, if locked previously somewhere
                FileHelper.SetReadWrite(path);

                // write all the file
                using (FileStream fsRead = new FileStream(path,
                                                          FileMode.Create,
                                                          FileAccess.Write, FileShare.ReadWrite))
                {
                    d.GetLatestRelease(fsRead);
                    fsRead.Close();
                }
            }

            // Lock file, to protect from master change, and verify after if it is really a read only file.
            if (setReadOnly) FileHelper.SetReadOnly(path);
        }

        /// <summary>
        /// Save lastest valid content of document in document.Release.ReleaseValidated
        /// </summary>
        /// <param name="d"></param>
        public static void SaveLatestReleaseOnFS(IDocument d, bool setReadOnly)
        {
            SaveLatestReleaseOnFS(d, d.FullPath, setReadOnly);
        }

        /// <summary>
        /// Save the content of a release associated with his document, the release
        /// will be save under a generated path on the release object.
        /// 
        /// If the path pass by argument is not null, it will override it.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="path">The path on which you want to save the release</param>
        /// <param name="setReadOnly">Specify if the file will be readonly</param>
        /// <returns>Error str if operation has failed</returns>
        public static string SaveReleaseOnFS(IRelease r, string path, bool setReadOnly)
        {
            object thisLock;
            // The shared lock serialises every release save across threads, and the document lock
            // below nests inside it, always in that order.
            lock (thisLock = myLock)
            {
                Assert.IsValid(r, "release");
                IDocument d = r.Document;
                Assert.IsValid(d, "invalid_release_doc");


                if (!CheckAndCreateFolderOnFS(d.Folder, d.Id))
                {
                    Trace.WriteLine(string.Format("Cannot create properly the folder"));
                    return "Error.CantCreateFolder";
                }

                #region Verify permission on document to save it

                // Missing read rights return an error string here instead of throwing as the
                // document saves do.
                if (!
                     PermissionManager.GetPermission(d.Id, SEObjectTypes.Document, Data.PeerId).hasPerm(
                        RightEnum.READ))
                {
                    Trace.WriteLine(" >Don't save because so Read Right for doc " + d.Id);
                    return "Error.NoReadRights";
                }
                #endregion

                // Lock read/write operation on document ...
                lock (d)
                {
                    if (!d.IsEarly && d.CanOpenRelease(r))
                    {
                        // A null path falls back to the release's own generated path.
                        path = path ?? r.FullPath;

                        // The read-only attribute is cleared before FileMode.Create, which would
                        // fail on a read-only file left by an earlier save.
                        FileHelper.SetReadWrite(path);

                        // write all the file
                        using (
                            FileStream fsRead = new FileStream(path,
                                                               FileMode.Create,
                                                               FileAccess.Write,
                                                               FileShare.None))
                        {
                            d.GetRelease(fsRead, r);
                            fsRead.Close();
                        }

                        if (setReadOnly) FileHelper.SetReadOnly(path);
                        return null;
                    }
                }
                // Reached when the document is early or the release cannot be opened; no file is
                // written then.
                return "Error.IncompleteContent";
            }
        }

        /// <summary>
        /// Save the content of a release associated with his document, the release
        /// will be save under a generated path on the release object.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="setReadOnly">Specify if the file will be readonly</param>
        public static string SaveReleaseOnFS(IRelease r, bool setReadOnly)
        {
            return SaveReleaseOnFS(r, r.FullPath, setReadOnly);
        }
        #endregion

        #region Create 

        /// <summary>
        /// Check that a folder exists on the file system if it is referenced inside SE, 
        /// if not we call create Folder for efs
        /// </summary>
        public static bool CheckAndCreateFolderOnFS(IFolder f, params Guid[] exceptDocs)
        {
            // Parents are checked recursively up to the group folder, so every ancestor is created
            // before its child; a null folder returns false.
            if (
                (f!= null && f.Id != f.GroupId && !f.IsEarly && CheckAndCreateFolderOnFS(f.Parent))
                ||
                (f != null && f.Id == f.GroupId && !f.Group.IsEarly)
                )
            {
                if (!Directory.Exists(f.FullPath))
                {
                    #region Security, Never create a folder manually from VaultPath !
                    // Only folders referenced in the catalogue reach this creation, so the disk
                    // never holds folders the catalogue does not know.
                    Directory.CreateDirectory(f.FullPath);
                    #endregion
                }
                return true;
            }
            return false;
        }
        #endregion

    }
}
