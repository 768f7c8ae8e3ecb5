/*
 * Connects the user interface to the folder service. It creates and renames folders, imports files
 * and directory trees from disk into a repository folder, archives groups, folders and documents
 * into a zip file, and lists the documents in conflict under a folder. An import runs on a
 * background delegate while a progress form is shown on ControlContainer. Progress updates are
 * sent back to that control's thread, and the form's Closed event sets a flag that the worker
 * checks before each item. ControlContainer must therefore be set before an import that has items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Windows.Forms;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Applications.SEProgressBar;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Exceptions;
using System.Threading;
using System.Xml.Serialization;
using Com.EltaNex.Applications.Configuration;
using UILogic.Forms;

namespace UILogic
{
    public class FolderLogic : MarshalByRefObject, SEInterfaces.UILogic.IFolderLogic
    {
        #region Private private private private private private private private private private private 

        /// <summary>
        /// Folder service taken from the singleton in the constructor; every folder lookup in the
        /// instance methods goes through it.
        /// </summary>
        private readonly IFolderService m_fs;
        private readonly IGroupService m_gs;
        /// <summary>
        /// Backing field for ControlContainer; it stays null until a caller assigns the property.
        /// </summary>
        private Control container;

        #endregion Private private private private private private private private private private private

        #region Constructor Constructor Constructor Constructor Constructor Constructor Constructor

        /// <summary>
        /// Internal, so instances are only created inside this assembly.
        /// </summary>
        internal FolderLogic()
        {
            m_fs = FolderServiceSingleton.Get();
        }

        #endregion Constructor Constructor Constructor Constructor Constructor Constructor Constructor

        #region Public Methods Public Methods Public Methods Public Methods Public Methods Public Methods Public Methods Public Methods

        //Add Folder
        public Guid AddFolder(Guid parentFolderId, String name, String description)
        {
            // The parent id must be a real id, and the parent must exist before a child can be
            // attached to it.
            Assert.False(parentFolderId == Guid.Empty, "parentFolderId");
            String descriptionNew = description;

            IFolder folder = m_fs.LoadFolderById(parentFolderId);
            Assert.IsValid(folder, string.Format("Parent folder '{0}' does not exist", parentFolderId));

            // The name is checked untrimmed here but stored trimmed below.
            if (!StringUtilities.IsValidPathName(name))  throw new Exception(LocalizedString.Get("Message.dir_name_invalid"));

            // An invalid description is replaced by an empty one instead of being rejected.
            if (!StringUtilities.IsValid(descriptionNew)) descriptionNew = string.Empty;

            try
            {
                IFolder newfolder = folder.AddFolder(name.Trim(), descriptionNew, "properties");
                return newfolder.Id;
            }
            catch (NotUniqueException)
            {
                throw new Exception(LocalizedString.Get("Message.duplicate_dirname", name));
            }
        }

        /// <summary>
        /// Returns true only when the folder was written back through CommitChanges, and false when
        /// the stored name and description already equal the arguments.
        /// </summary>
        public bool UpdateFolder(Guid folderId, string name, string description)
        {
            Assert.IsValid(folderId == Guid.Empty, "folderId");
            Assert.IsValid(name, "name");
            Assert.IsValid(description);

            bool IsChanged = false;

            string descriptionNew = description.Trim();
            string nameNew = name.Trim();

            if (!StringUtilities.IsValidPathName(nameNew))  throw new Exception(LocalizedString.Get("Message.dir_name_invalid"));
            if (!StringUtilities.IsValid(descriptionNew)) descriptionNew = string.Empty;

            IFolder folder = m_fs.LoadFolderById(folderId);
            Assert.IsValid(folder, "folder");

            //whether already change value or not
            if (folder.Name != name || folder.Description != description)
            {
                // The sibling lookup runs only on a real rename, so a change to the description
                // alone never collides with the folder itself.
                if (folder.Name != nameNew && m_fs.FolderExists(nameNew, folder.ParentId)) // If folderName was changed, it have to search a folder
                    throw new Exception(LocalizedString.Get("Message.duplicate_dirname", name, folder.Name));

                folder.Name = nameNew;
                folder.Description = descriptionNew;

                folder.CommitChanges();

                IsChanged = true;
            }
            return IsChanged;
        }

        public void AddFilesAndFolders(IntPtr parent, IList<string> paths, Guid parentFolderId)
        {
            // The recursive count of files and directories, skipping reparse points, sizes the
            // progress form.
            int dircount = FileHelper.GetFilesAndDirectories(paths, true, FilesAndDirectoriesOptions.Recursive | FilesAndDirectoriesOptions.SkipReparsePoints).Count;

            var bar = SEProgamFormContainer.Create(ProgressBarType.AddFile);
            // The handler marks the form closed; the worker polls that flag to stop when the user
            // closes it.
            bar.Closed += new EventHandler(bar_Closed);
            bar.ItemCount = dircount;

            IWin32Window w = Windows.WindowsHelper.InternalWin32Window.FromHandle(parent);
            IntPtr p = IntPtr.Zero;

            // Runs on the control's thread. It resolves the owner handle there and shows the form;
            // p stays IntPtr.Zero when no window wraps the handle or when there is nothing to
            // import.
            MethodInvoker invoker = delegate
            {
                p = w == null ? IntPtr.Zero : w.Handle;
                bar.Show(ControlContainer);
            };

            if (bar.ItemCount > 0)
            {
                // Invoke is synchronous, so p is set and the form is visible before the background
                // work starts.
                if (ControlContainer.InvokeRequired)
                    ControlContainer.Invoke(invoker);
                else
                {
                    invoker();
                }
            }            

            // Imports the paths, then offers the check-in reminder unless the import failed and
            // set cancel.
            var progressDirectoryAssignor = new MethodInvoker(delegate
            {
                bool cancel = false;
                AddFilesAndFoldersInternal(p, paths, parentFolderId, bar, ref cancel);

                if (!cancel)
                    if (DialogBox.ShouldAsk("AskFor.CheckInConfirm"))
                        DialogBox.ShowDialog(w, "AskFor.CheckInConfirm", LocalizedString.Get("Message.CheckInConfirm"), MessageBoxButtons.OK);
            });
            // BeginInvoke on a delegate runs it on a thread-pool thread, so this method returns
            // before the import finishes.
            progressDirectoryAssignor.BeginInvoke(null, null);
        }

        public void Archive(IList<Guid> guids, IntPtr ownerHandle, bool askQuestion)
        {
            ArchiveConfigManager manager = ArchiveConfigManager.Instance;
            List<IFSObject> list = new List<IFSObject>();

            // A null or empty id list does nothing and shows no dialog.
            if (guids != null && guids.Count > 0)
            {
                // Defaults to Yes, so with askQuestion false the confirmation is skipped.
                DialogResult result = DialogResult.Yes;

                if (askQuestion)
                {
                    Dictionary<string, object> contents = new Dictionary<string, object>();
                    contents.Add("Button.No", DialogResult.No);
                    contents.Add("Button.Yes", DialogResult.Yes);

                    result = (DialogResult)SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowMessageBox(ownerHandle, LocalizedString.Get("Message.Confirm.Archive"), LocalizedString.Get("se_confirm"), contents, MessageBoxIcon.Question, null);
                }

                if (result == DialogResult.Yes)
                {
                    IWin32Window iwindow = Windows.WindowsHelper.InternalWin32Window.FromHandle(ownerHandle);
                    FileDialog fd = new SaveFileDialog();
                    fd.AddExtension = true;
                    fd.DefaultExt = ".zip";
                    fd.CheckPathExists = true;
                    fd.RestoreDirectory = true;
                    fd.Filter = "(*.zip)|*.zip";
                    fd.Title = LocalizedString.Get("Title.Archive");
                    // Cancelling the save dialog ends the call before any id is resolved.
                    if (fd.ShowDialog(iwindow) != DialogResult.OK) return;

                    // Each id is tried as a group first, then as a folder, then as a document; an
                    // id that matches none of them is skipped without notice.
                    foreach (Guid id in guids)
                    {
                        IGroup group = Group.m_manager.LoadGroupById(id);
                        if (group != null) list.Add(group);
                        else
                        {
                            IFolder folder = Folder.m_manager.LoadFolderById(id);
                            if (folder != null) list.Add(folder);
                            else
                            {
                                IDocument document = Document.m_manager.LoadDocumentById(id);
                                if (document != null) list.Add(document);
                            }
                        }
                    }

                    // The archive is written only when at least one id resolved.
                    if (list != null && list.Count > 0)
                    {
                        manager.Archive(fd.FileName, list, iwindow);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown folder id. Otherwise it returns the names of conflicted
        /// documents anywhere beneath the folder, one per line, and an empty string when there are
        /// none.
        /// </summary>
        public SEInterfaces.UILogic.InvalidDocs ContainsInvalidDoc(Guid fid)
        {
            IFolder f = m_fs.LoadFolderById(fid);
            if (f != null)
            {
                List<string> conflicts = new List<string>();
                List<string> incompletes = new List<string>();
                ContainsInvalidDoc(f, conflicts, incompletes);
                return new SEInterfaces.UILogic.InvalidDocs(string.Join("\n", conflicts.ToArray()), string.Join("\n", incompletes.ToArray()));
            }
            return null;
        }
        /// <summary>
        /// Walks depth first: it lists the documents directly in f, then recurses into each
        /// subfolder, appending to the shared lists as it goes.
        /// </summary>
        static void ContainsInvalidDoc(IFolder f, List<string> conflicts, List<string> incompletes)
        {
            List<IDocument> docs = new List<IDocument>();
            ((FolderManager)FolderServiceSingleton.Get()).GetDocuments(null, docs, f.Id, false);
            foreach (IDocument document in docs)
            {
                if (document.IsInConflict)
                    conflicts.Add(document.Name);
            }

            List<IFolder> ifs = new List<IFolder>();
            ((FolderManager)FolderServiceSingleton.Get()).GetFolders(null, ifs, f.Id);
            foreach (IFolder folder in ifs)
            {
                ContainsInvalidDoc(folder, conflicts, incompletes);
            }
        }

        /// <summary>
        /// Archives after asking the user for confirmation.
        /// </summary>
        public void Archive(IList<Guid> guids, IntPtr ownerHandle)
        {
            Archive(guids, ownerHandle, true);
        }
        /// <summary>
        /// A null lease means the remoting lifetime service never expires this object, so a remote
        /// proxy stays usable for as long as the object is published.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion Public Methods Public Methods Public Methods Public Methods Public Methods Public Methods Public Methods Public Methods

        #region Public Properties Public Properties Public Properties Public Properties Public Properties Public Properties 

        public Control ControlContainer
        {
            get
            {
                return container;
            }
            set
            {
                container = value;
            }
        }


        #endregion Public Properties Public Properties Public Properties Public Properties Public Properties Public Properties 

        #region Private Methods Private Methods Private Methods Private Methods Private Methods Private Methods Private Methods 

        /// <summary>
        /// From a worker thread, BeginInvoke posts the update and does not wait for the form to
        /// redraw; on the control's own thread the update runs at once.
        /// </summary>
        private void PerformProgress(IPerformProgress bar, IFSObject fsObject, string path)
        {
            var invoker = new MethodInvoker(delegate
            {
                bar.Progress(fsObject, path);

            });

            if (ControlContainer.InvokeRequired)
                ControlContainer.BeginInvoke(invoker);
            else
                invoker();
        }

        /// <summary>
        /// Imports paths into the folder parentFolderId. Each directory becomes a folder named
        /// after it, and its files and then its subdirectories are imported into that new folder by
        /// recursion. cancel is passed by ref so that a failure at any depth reaches the outer
        /// caller, and any later call returns at its first line.
        /// </summary>
        private void AddFilesAndFoldersInternal(IntPtr parent, IEnumerable<string> paths, Guid parentFolderId, SEProgamFormContainer bar, ref bool cancel)
        {
            if (cancel) return;

            try
            {
                IFolder folder = m_fs.LoadFolderById(parentFolderId);
                if (folder != null)
                {
                    foreach (string path in paths)
                    {
                        // Checked before every path, so closing the form stops the import at the
                        // next item, including items inside nested directories.
                        if (bar.IsClosed) return;

                        if ((File.GetAttributes(path) & FileAttributes.Directory) != 0)
                        {
                            var info = new DirectoryInfo(path);

                            // The directory name is used as both the folder name and its
                            // description.
                            IFolder newFolder = folder.AddFolder(info.Name, info.Name, "-");
                            PerformProgress(bar, newFolder, path);

                            if (newFolder != null)
                            {
                                string[] files = Directory.GetFiles(path, "*");    //files
                                if (files.Length > 0) AddFilesAndFoldersInternal(parent, files, newFolder.Id, bar, ref cancel);

                                string[] directories = Directory.GetDirectories(path, "*");     //dir
                                if (directories.Length > 0) AddFilesAndFoldersInternal(parent, directories, newFolder.Id, bar, ref cancel);
                            }
                        }
                        else //only file
                        {
                            IDocument doc = folder.AddDocument(path, LocalizedString.Get("Message.BaseLineComment"), "properties");

                            PerformProgress(bar, doc, path);
                        }

                        // A short pause between items.
                        Thread.Sleep(20);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this level and marks the whole import as cancelled.
                cancel = true;

                // Duplicate-name errors are shown through the three-argument overload; an
                // exception tagged with a "normal" data key shows only its message, and any other
                // exception is shown whole.
                if (ex is NotUniqueException)
                {
                    SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(parent, ex, false);
                }
                else
                {
                    if (ex.Data.Contains("normal")) SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(parent, ex.Message);
                    else SEInterfaces.MsgBox.MessageBoxHelper.Get().ShowError(parent, ex);
                }


                // The progress form is closed on failure, so the user is not left with an open
                // form.
                if (bar != null) bar.Close();
            }
        }

        public void ForceFolderSynchronization(List<Guid> fids, IntPtr ownerHandle)
        {
            // Asks the folder service to synchronize the given folder ids.
            m_fs.AskForSynchronizationFor(fids);
        }

        /// <summary>
        /// Sets the flag that AddFilesAndFoldersInternal reads before each path.
        /// </summary>
        private static void bar_Closed(object sender, EventArgs e)
        {
            ((SEProgamFormContainer)sender).IsClosed = true;
        }

        #endregion Private Methods Private Methods Private Methods Private Methods Private Methods Private Methods Private Methods 
    }
}
