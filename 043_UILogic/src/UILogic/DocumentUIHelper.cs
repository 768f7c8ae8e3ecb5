/*
 * Opens stored documents and releases in an external application and tracks each open session
 * until it ends, then cleans up the local copy or asks whether to check in. Open checks read
 * permission and completeness. OpenDocument or OpenRelease then put the right file on disk
 * (PrepareFileOpening, checkOutDoc) and call OpenFSObject. OpenFSObject launches the file and
 * registers an OpenDocInfo in the static openedDocs table, keyed by the Office listener or
 * ProcessBag that will raise the close event. Close events (handler_OnDocumentClose,
 * process_Exited, dl_ApplicationQuit) find the session by that sender, remove it and hand it to
 * AfterDocClose on a new thread. MergeDocument and MergeReleases reuse the same tracking for merge
 * sessions, and every access to openedDocs locks on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;


using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Applications;
using Com.EltaNex.Tools;
using MergerInterface;
using SEInterfaces.MsgBox;
using System.Diagnostics;
using Windows;
using SEInterfaces;
using MsgBox = SEInterfaces.MsgBox;
using UILogic.Forms;
using SEInterfaces.UILogic;
using System.Threading;
using System.Drawing;
using static global::Windows.WindowsHelper;
using ZalreTix.Client.Windows;

namespace UILogic
{
    /// <summary>
    /// Instances carry the services and the close callback, while the table of open sessions is
    /// static and so shared by every instance.
    /// </summary>
    internal class DocumentUIHelper
    {
        /// <summary>
        /// Keys are the exact event sources (IOfficeDocumentListener or ProcessBag), so a close
        /// handler can find its session from the sender alone; each read or write must hold a lock
        /// on this dictionary.
        /// </summary>
        private static readonly Dictionary<object, OpenDocInfo> openedDocs = null;
        /// <summary>
        /// Copied onto OpenDocInfo for Office listener sessions and merge sessions; sessions
        /// tracked through a ProcessBag do not receive it in OpenFSObject.
        /// </summary>
        private readonly AfterCloseCallBack afterCloseCallBack;
        private readonly DocumentLogic m_dl;
        private readonly SEInterfaces.IDocumentService m_ds;
        private readonly Com.EltaNex.Common.PeerService.IPeerService m_ps;

        static DocumentUIHelper()
        {
            openedDocs = new Dictionary<object, OpenDocInfo>();
        }

        public DocumentUIHelper(
            DocumentLogic dl,
            AfterCloseCallBack afterCloseCallBack)
        {
            // Both services come from process-wide singletons at construction, so every instance
            // talks to the same document and peer services.
            m_ds = Com.EltaNex.Common.DocumentService.DocumentServiceSingleton.Get();
            m_ps = Com.EltaNex.Common.PeerService.PeerServiceSingleton.Get();
            m_dl = dl;
            this.afterCloseCallBack = afterCloseCallBack;
        }

        //Open
        #region Open

        /// <summary>
        /// Open a new process
        /// </summary>
        private void OpenFSObject(
            IFSObject fsObject,
            IntPtr hwnd, 
            Boolean readOnly, 
            Boolean openWith,
            ICollection<IRelease> mergeSources)
        {
            // Before launching, an unread document is marked read and committed locally; the lock
            // on the document serializes this with the other methods here that lock the same
            // document object.
            Assert.IsValid(fsObject, "fsObject");

            // Is read file
            if (fsObject is IDocument)
            {
                IDocument document = fsObject as IDocument;
                if (!document.IsRead)
                {
                    lock (document)
                    {
                        document.IsRead = true;
                        document.CommitLocally();
                    }
                }
            }

            try
            {
                string path = fsObject.FullPath;
                object handler = null;

                // The session info is built before the launch mode is known; it is registered only
                // if a handler object is obtained further down.
                OpenDocInfo openDocInfo = new OpenDocInfo(fsObject, path, DateTime.Now, hwnd);

                // Merge sources are attached and the merge state saved before launching, so that
                // AfterDocClose can later remove their temporary files through
                // DeleteTempMergedObjects.
                if (mergeSources != null && mergeSources.Count > 0)
                {
                    openDocInfo.AddMergedObjects(mergeSources);
                    openDocInfo.SaveMergeState();
                }

                // openWith shows the application chooser instead of the default association; ms
                // comes back non-null when an Office document service handles the file, and
                // otherwise a Process may be returned.
                Process process = openWith ? 
                    OpenWithManager.OpenFileWith(path, InternalWin32Window.FromHandle(hwnd), out OfficeDocumentService ms) :
                    OpenWithManager.OpenFile(path, InternalWin32Window.FromHandle(hwnd), out ms);
                // The Office listener path takes precedence: when ms is set, the returned process
                // is not tracked at all.
                if (ms != null)
                {
                    Console.WriteLine("################## OPEN WITH ODC");
                    openDocInfo.readOnly = readOnly;
                    openDocInfo.afterCloseCallBack = this.afterCloseCallBack;
                    if (ms != null)
                    {
                        IOfficeDocumentListener listener = null;
                        try
                        {
                            // The close and quit handlers are attached before listener.Open so
                            // that events raised once the document is open reach
                            // handler_OnDocumentClose and dl_ApplicationQuit; if creation or
                            // opening throws, the error is shown and the listener disposed.
                            listener = ms.CreateListener(path);
                            listener.DocumentClose += new DocumentCloseEventHandler(handler_OnDocumentClose);
                            listener.ApplicationQuit += new ApplicationQuitEventHandler(dl_ApplicationQuit);
                            handler = listener;
                            listener.Open();
                        }
                        catch (Exception ex)
                        {
                            MsgBox.MessageBoxHelper.Get().ShowError(hwnd, ex, false);
                            if (listener != null) ((IDisposable)listener).Dispose();
                        }
                    }
                }
                else if (process != null)
                {
                    Console.WriteLine("################## OPEN WITH PROCESS BAG");
                    Console.WriteLine("################## file ={0} # exits = {1} ", path, System.IO.File.Exists(path)); 
                    // The launched process is wrapped so its Exited event can serve as the close
                    // signal and as the dictionary key.
                    var processBag = new ProcessBag(process);
                    string file;
                    // Reading MainModule of a process can throw; the executable associated with
                    // the file is then used as the module path instead.
                    try { file = process.MainModule.FileName; }
                    catch { file = FileAssociationHelper.FindExecutable(path); }
                    // When the resolved path ends in ".dll", no Exited handler is attached and
                    // handler stays null, so the session is never registered and no close handling
                    // runs for it.
                    bool isDll = file.EndsWith(".dll");
                    if(!isDll) { 
                        processBag.Exited += new EventHandler(process_Exited);
                        handler = processBag;
                    }
                }

                // Only sessions with a handler enter openedDocs; Dictionary.Add throws on a key
                // already present, which the generic catch below reports.
                if (handler != null)
                {
                    openDocInfo.Handler = handler;
                    lock (openedDocs)
                    {
                        openedDocs.Add(handler, openDocInfo);
                    }
                }
            }
            catch (Win32Exception win32ex)
            {
                // Win32 failures from the launch are shown as the localized system message for
                // their native error code.
                MsgBox.MessageBoxHelper.Get().ShowError(hwnd, LocalizedString.GetSystemErrorMessage(win32ex.NativeErrorCode));
            }
            catch (Exception ex)
            {
                MsgBox.MessageBoxHelper.Get().ShowError(hwnd, ex, false);
            }
        }

        /// <summary>
        /// Convenience overload for a plain open without merge sources.
        /// </summary>
        private void OpenFSObject(
            IFSObject fsObject,
            IntPtr hwnd,
            Boolean readOnly,
            Boolean openWith)
        {
            OpenFSObject(fsObject, hwnd, readOnly, openWith, null);
        }
        #endregion

        /// <summary>
        /// Narrows the document's release history to releases that are in conflict, not validated
        /// and not deleted, then merges them in reverse history order.
        /// </summary>
        public void MergeDocument(IDocument document, IntPtr hwnd)
        {
            try
            {
                List<IRelease> releases = document.ReleaseHistory;

                // Iterating backwards lets RemoveAt drop entries without shifting the ones not yet
                // visited; e.g. history [A, B, C] with only B and C in conflict leaves [B, C],
                // which the later Reverse turns into [C, B].
                for (Int32 i = releases.Count - 1; i >= 0; i--)
                {
                    IRelease release = releases[i];
                    Boolean todelete = release.IsInConflict &&
                                          !release.IsValidated &&
                                          !release.IsDeleted;

                    if (!todelete)
                        releases.RemoveAt(i);
                }

                // A merge needs at least two conflicting releases; zero or one ends with the "no
                // conflict" message.
                if (releases.Count <= 1)
                {
                    MsgBox.MessageBoxHelper.Get().ShowError(hwnd, "Message.NoConflictFound");
                    return;
                }

                releases.Reverse();

                MergeReleases(releases, hwnd);
            }
            catch (Exception ex)
            {
                MsgBox.MessageBoxHelper.Get().ShowError(hwnd, ex, false);
            }
        }

        /// <summary>
        /// Checks the releases, checks the document out, then either merges through the Office
        /// merge service or opens the releases side by side with the current release as the tracked
        /// working copy.
        /// </summary>
        public void MergeReleases(IList<IRelease> releases, IntPtr hwnd)
        {
            try
            {
                if (releases == null || releases.Count <= 0)
                {
                    MessageBoxHelper.Get().ShowError(hwnd, "To merge, you must specify more than 1 release");
                    return;
                }

                // Comparing each adjacent pair of DocumentIds is enough to require that all
                // releases belong to one document; completeness is checked on each release the
                // loop visits.
                for (Int32 i = 0; i < releases.Count - 1; i++)
                {
                    if (releases[i].DocumentId != releases[i + 1].DocumentId)
                    {
                        MsgBox.MessageBoxHelper.Get().ShowError(hwnd, "All release are not from the same document");
                        return;
                    }

                    if (!releases[i].IsComplete)
                    {
                        MessageBoxHelper.Get().ShowError(hwnd, "Error.ReleaseIncomplete", releases[i].Sequence.ToString());
                        return;
                    }
                }

                // The document is checked out before its working file at FullPath is overwritten
                // below; if the checkout is refused, nothing is changed.
                IDocument document = releases[0].Document;

                if (!checkOutDoc(document, OpeningOptions.Unknown, hwnd)) return;

                // Try to use office merge service
                OfficeDocumentService odcService = OfficeDocumentService.CreateMergeServiceFromFileName(document.FullPath, MergeConfigManager.Instance);

                // Servies available and this kind of document can be merge. 
                Boolean OfficeMergeSupported = odcService != null && odcService.IsFileMergeRecommended(document.FullPath, MergeConfigManager.Instance);

                // Office doc merge: put the release files at hand, save bases
                List<String> releaseFiles = new List<string>(releases.Count);
                // Releases are saved from the last to the first, so releaseFiles[0] is the last
                // release of the input list; e.g. [R1, R2, R3] all saved gives paths [R3, R2, R1],
                // and R3 becomes the main file.
                List<IRelease> releaseWithoutOfficeMergeSupport = new List<IRelease>(releases.Count);
                for (Int32 i = releases.Count - 1; i >= 0; i--)
                {
                    IRelease release = releases[i];

                    // save local version
                    String saveError = document.SaveRelease(release,null);
                    // A release that fails to save is reported and left out of both lists, and the
                    // loop goes on; error texts not starting with "Error." are replaced by a
                    // generic key so the message box always gets a localization key.
                    if(saveError != null)
                    {
                        if (!saveError.StartsWith("Error."))
                        {
                            Debug.WriteLine("?> Replace error message " + saveError + " with Error.CannotCreateRelease");
                            saveError = "Error.CannotCreateRelease";
                        }
                        MsgBox.MessageBoxHelper.Get().ShowError(hwnd, saveError, document.Name, release.Sequence.ToString());
                    }
                    else if (OfficeMergeSupported)
                        //all the releaseFile in this list
                        releaseFiles.Add(release.FullPath);
                    else
                        releaseWithoutOfficeMergeSupport.Add(release);
                }

                // At least two saved files are needed; with merge support but only one file,
                // neither branch runs and nothing opens.
                if (OfficeMergeSupported && releaseFiles.Count > 1)
                {
                    //Office merge: included the first in the doc
                    String mainFile = releaseFiles[0];
                    // The main file is copied over the working copy and made writable; the
                    // remaining files are then merged into that working copy by the service.
                    releaseFiles.RemoveAt(0);

                    System.IO.File.Copy(mainFile, document.FullPath, true);
                    FileHelper.SetReadWrite(document.FullPath);

                    IOfficeDocumentListener listener = odcService.Merge(
                        document.FullPath,
                        releaseFiles.ToArray());

                    listener.DocumentClose += new DocumentCloseEventHandler(handler_OnDocumentClose);
                    listener.Open();
                    listener.ApplicationQuit += new ApplicationQuitEventHandler(dl_ApplicationQuit);

                    // The merge session is registered under the listener with every input release
                    // as a merged object, so closing it deletes their temporary files in
                    // AfterDocClose.
                    OpenDocInfo openDocInfo = new OpenDocInfo(document, document.FullPath, DateTime.Now, hwnd);
                    openDocInfo.AddMergedObjects(releases);
                    openDocInfo.afterCloseCallBack = this.afterCloseCallBack;
                    openDocInfo.Handler = listener;

                    lock (openedDocs)
                    {
                        openedDocs.Add(listener, openDocInfo);
                    }

                    openDocInfo.SaveMergeState();
                }
                else if (!OfficeMergeSupported && releaseWithoutOfficeMergeSupport.Count > 1)
                {
                    // The informational dialog appears only while the user has not turned it off
                    // through DialogBox.ShouldAsk.
                    if (DialogBox.ShouldAsk("AskFor.MergeNotSupported"))
                        DialogBox.ShowDialog(
                            InternalWin32Window.FromHandle(hwnd),
                            "AskFor.MergeNotSupported",
                            LocalizedString.Get("Message.MergeNotSupported"),
                            MessageBoxButtons.OK);

                    // first is the document's current release; List.Remove drops it from the list
                    // when an equal entry is present, so it is not also opened as a side copy.
                    IRelease first = releaseWithoutOfficeMergeSupport[0].Document.Release;
                    releaseWithoutOfficeMergeSupport.Remove(first);


                    // The current release file becomes the working copy, its own file is deleted
                    // from disk, and the working copy is made writable for editing.
                    System.IO.File.Copy(first.FullPath, document.FullPath,true);
                    FileSystemManager.DeleteFromFS(first);
                    FileHelper.SetReadWrite(document.FullPath);
                    // The other releases open in their default application and are not registered,
                    // so closing them triggers nothing.
                    foreach (IRelease rel in releaseWithoutOfficeMergeSupport)
                    {
                        OpenWithManager.OpenFile(
                            rel.FullPath,
                            InternalWin32Window.FromHandle(hwnd),
                            out OfficeDocumentService _);
                    }

                    // first is added back so the tracked session lists every release as a merge
                    // source before the working document is opened for writing.
                    releaseWithoutOfficeMergeSupport.Add(first);
                    OpenFSObject(first.Document, hwnd, false, false,releaseWithoutOfficeMergeSupport);
                }
            }
            catch (Exception ex)
            {
                MsgBox.MessageBoxHelper.Get().ShowError(hwnd, ex, false);
            }
        }

        #region Handlers
        /// <summary>
        /// Handles launcher processes that exit quickly after passing the file to another instance.
        /// If the tracked process lived at most two seconds, a running process with the same name
        /// is looked for, matched by main module path when that is known. A match takes over the
        /// session under a new ProcessBag. Otherwise the document is treated as closed.
        /// </summary>
        private void process_Exited(object sender, EventArgs e)
        {
            ProcessBag pb = sender as ProcessBag;

            Process realFendProcess = null;

            if (pb != null)
            {
                // check realFendProcess


                TimeSpan contractTime = TimeSpan.FromSeconds(2);
                // Example: start 10:00:00.0 and exit 10:00:01.5 give 1.5 s, within the 2 s limit,
                // so a successor process is searched; an exit at 10:00:03 goes straight to the
                // close path.
                TimeSpan execTime = pb.Process.ExitTime.Subtract(pb.Process.StartTime);
                if (pb.Process.HasExited && execTime <= contractTime)
                {
                    Process[] processes = Process.GetProcessesByName(pb.ProcessName);
                    if (processes != null && processes.Length > 0)
                    {
                        Boolean found = false;
                        // The loop ends at the first match because realFendProcess is then
                        // non-null.
                        for (Int32 i = 0; i < processes.Length && realFendProcess == null; i++)
                        {
                            if (!string.IsNullOrEmpty(pb.FileName))
                            {
                                string moduleFileName;
                                // Processes whose main module cannot be read are skipped; module
                                // paths are compared case-insensitively through ToUpper.
                                try { moduleFileName = processes[i].MainModule.FileName; }
                                catch { continue; }
                                if (moduleFileName.ToUpper() == pb.FileName.ToUpper())
                                    found = true;
                            }
                            else
                            {
                                // Without a known file name, the first process with the same name
                                // is taken as the successor.
                                found = true;
                            }

                            if (found)
                            {
                                realFendProcess = processes[i];
                                // Process.Exited is raised only when EnableRaisingEvents is true,
                                // so this is required for the successor's exit to be seen.
                                realFendProcess.EnableRaisingEvents = true;
                            }
                        }
                    }
                }

                // No successor means the editor is gone, so the normal close handling runs for the
                // old sender.
                if (realFendProcess == null)
                    handler_OnDocumentClose(sender, new DocumentCloseEventArg(true));
                else
                {
                    lock (openedDocs)
                    {
                        // The session is re-keyed: the old ProcessBag entry is replaced by a new
                        // one with the same OpenDocInfo, and its Exited routes back here, so the
                        // two-second check repeats for the successor.
                        if (openedDocs.ContainsKey(sender))
                        {
                            OpenDocInfo openDoc = openedDocs[sender];
                            openedDocs.Remove(sender);
                            ProcessBag newHandler = new ProcessBag(realFendProcess);
                            openDoc.Handler = newHandler;
                            newHandler.Exited += new EventHandler(process_Exited);
                            openedDocs.Add(newHandler, openDoc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs close handling for the session when the Office application quits.
        /// handler_OnDocumentClose locks openedDocs again on the same thread, which Monitor locks
        /// allow. The MSOffice listener is disposed afterwards.
        /// </summary>
        private void dl_ApplicationQuit(object sender, EventArgs arg)
        {
            lock (openedDocs)
            {
                if (openedDocs.ContainsKey(sender))
                {
                    Trace.WriteLine("Opened document found");
                    handler_OnDocumentClose(sender, new DocumentCloseEventArg(true));
                    if (sender is MSOfficeDocumentListener)
                        ((IDisposable)sender).Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up the session by sender and, unless its tracked process is still running, removes
        /// it and starts AfterDocClose on a new thread. AfterDocClose therefore shows its dialogs
        /// without holding the openedDocs lock. The event argument is not read.
        /// </summary>
        private void handler_OnDocumentClose(object sender, DocumentCloseEventArg arg)
        {
            if (sender == null) return;

            lock (openedDocs)
            {
                if (!openedDocs.ContainsKey(sender))
                {
                    Trace.WriteLine("######## Opened document not found");
                    return;
                }

                var openDocInfo = openedDocs[sender];
                // A ProcessBag session whose process has not exited is kept and its files left in
                // place; this covers a close signal arriving while the editor process is still
                // alive.
                if (openDocInfo.Handler is ProcessBag)
                {
                    var handlerPB = (ProcessBag)openDocInfo.Handler;
                    if (handlerPB.Process != null && !handlerPB.Process.HasExited)
                    {
                        Trace.WriteLine(string.Format("########## Doc = {0}, Process = {1}, Process exit = {2}" +
                            " --> Do not delete the file", openDocInfo.Object.FullPath, handlerPB.ProcessName, handlerPB.Process.HasExited));
                        return;
                    }
                }
                AsyncHelper.LaunchInNewThread(new ParameterizedThreadStart(AfterDocClose), openDocInfo);
                openedDocs.Remove(sender);
            }
        }
        #endregion

        /// <summary>
        /// Removes the temporary files of merged releases; items that are not Release objects are
        /// ignored, and any exception is swallowed, which also ends the loop.
        /// </summary>
        private static void DeleteTempMergedObjects(OpenDocInfo odi)
        {
            try
            {
                foreach (IFSObject fso in odi.MergedObjects)
                    if (fso is Release)
                        ((Release)fso).RemoveTemp();
            }
            catch
            { }
        }

        /// <summary>
        /// Decides what happens to the local file once a session ends. A release copy is deleted
        /// when the local peer belongs to the document's group. A read-only or not-checked-out
        /// document is deleted unless unsynced changes exist and the user keeps them. A document
        /// checked out by this peer waits for the file to be free, then either offers
        /// sync/later/undo or undoes an unchanged checkout.
        /// </summary>
        private void AfterDocClose(Object obj)
        {
            OpenDocInfo odi = obj as OpenDocInfo;
            if (odi == null) return;

            try
            {
                IRelease release = odi.Object as IRelease;

                if (release != null)
                {
                    //if local recvfiles deleted
                    if (release.Document.Group.IsMember(m_ps.Local))
                    {
                        FileSystemManager.DeleteFromFS(odi.Object);
                    }
                    return;
                }

                IDocument doc = odi.Object as IDocument;
                if (doc == null) return;

                // Documents whose group does not include the local peer are left untouched.
                if (!doc.Group.IsMember(m_ps.Local)) return;

                bool forceDelete;
                // This branch covers sessions opened read-only as well as documents the local peer
                // does not hold checked out, whichever other flags are set.
                if (odi.readOnly || !doc.IsCheckOutByPeer(m_ps.Local.Id))
                {   // asking at anyway?
                    forceDelete = true;
                    // When the disk file differs from the stored document, deletion requires the
                    // user to accept losing the modifications; a refusal keeps the file.
                    if (!doc.IsDiskDocSync())
                    {
                        forceDelete = (MessageBoxHelper.Get().AskConfirm(odi.parentHandle, 
                            "Message.Warning.LooseModifications",
                            doc.Name) == DialogResult.Yes);
                    }
                    if (forceDelete)
                    {
                        FileSystemManager.DeleteFromFS(odi.Object as IDocument);
                    }
                    return;
                }

                // Temporary merged release files are removed before waiting for the working copy,
                // whatever the user chooses below.
                if (odi.IsMerge) DeleteTempMergedObjects(odi);

                // The wait form resolves once the file is no longer in use; Cancel or No raises an
                // exception whose localized message is shown by the catch below.
                DialogResult res = SafeFileManager.ShowWaitForm(doc.FullPath, InternalWin32Window.FromHandle(odi.parentHandle));

                if (res == DialogResult.Cancel || res == DialogResult.No)
                {
                    throw new Exception(LocalizedString.Get("Error.FileUsedSyncLater", doc.FullPath));
                }

                if (odi.DocumentChanged)
                {
                    // The document is reloaded by id so that a deletion made while it was open is
                    // detected before offering check-in.
                    IDocument latestDoc = m_ds.LoadDocumentById(doc.Id);
                    if (latestDoc != null && !latestDoc.IsDeleted)
                    {
                        //Ask check-in
                        Dictionary<string, Object> buttons = new Dictionary<string, object>();
                        buttons.Add("Button.SyncNow", 0);
                        buttons.Add("Button.SyncLater", 1);
                        buttons.Add("Button.UndoAll", 2);

                        // The button values 0, 1 and 2 map to the cases below: sync now checks in,
                        // sync later keeps the checkout, undo drops the local changes.
                        switch ((int) MsgBox.MessageBoxHelper.Get().ShowMessageBox(
                            odi.parentHandle,
                            LocalizedString.Get("Message.DoYouWant", latestDoc.Name),
                            LocalizedString.Get("se_confirm"),
                            buttons,
                            MessageBoxIcon.Question, null))
                        {
                            case 0:
                                // For a merge session the working file must still exist before it
                                // is checked in.
                                if (odi.IsMerge)
                                {
                                    String path = doc.FullPath;
                                    if (!System.IO.File.Exists(path))
                                        throw new FileNotFoundException("file_not_checkout");
                                }

                                m_dl.CheckIn(new Guid[] { doc.Id }, true, odi.parentHandle);
                                break;
                            case 1:
                                break;
                            case 2:
                                doc.UndoCheckOut();
                                break;
                        }
                    }
                    else
                    {
                        MessageBoxHelper.Get().ShowMessageBox(
                            odi.parentHandle,
                            LocalizedString.Get("Message.Can_not_check_in_deleted"),
                            LocalizedString.Get("se_error"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // An unchanged document that is still checked out has its checkout undone, so
                    // closing it does not leave it locked.
                    IDocument doco = odi.Object as IDocument;
                    if (doco != null && doco.IsCheckedOut)
                    {
                        Console.WriteLine("$$$$$ " + odi.DocumentChanged);
                        doco.UndoCheckOut();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including the wait-form cancel, is shown against the
                // session's parent window.
                MessageBoxHelper.Get().ShowError(odi.parentHandle, ex, false);
            }
        }

        /// <summary>
        /// Returns true at once when the document is complete. Otherwise, if its current release is
        /// complete, it asks VersionManager to complete the document and reports the state
        /// afterwards. The lock on the document serializes this with the other code that locks the
        /// same object.
        /// </summary>
        static internal bool IsDocumentComplete(IDocument document)
        {
            lock (document)
            {
                if (document.IsComplete)
                    return true;

                if (document.Release != null && document.Release.IsComplete)
                    VersionManager.TryComplete(null, (Document)document, null);

                return document.IsComplete;
            }
        }
        /// <summary>
        /// A deleted release is never complete; otherwise one completion attempt is made through
        /// VersionManager before checking again.
        /// </summary>
        static internal bool IsReleaseComplete(IDocument document, IRelease release)
        {
            lock (document)
            {
                if (!release.IsDeleted && VersionManager.IsReleaseComplete((Release)release))
                    return true;

                VersionManager.TryComplete(null, (Document)document, (Release)release);

                return !release.IsDeleted && VersionManager.IsReleaseComplete((Release)release);
            }
        }

        /// <summary>
        /// Checks the document out for the local peer. It returns true without touching disk when
        /// this peer already holds the checkout. It returns false when the file cannot be prepared,
        /// when no complete version exists, or when the user refuses to force a checkout held
        /// elsewhere; that refusal also deletes the local working copy.
        /// </summary>
        static internal bool checkOutDoc(IDocument d, OpeningOptions oo, IntPtr hwnd)
        {
            if (d.IsCheckOutByPeer(Com.EltaNex.Common.Global.Data.PeerId)) return true;
            if (!PrepareFileOpening(d, oo, hwnd)) return false;

            IRelease lastmod = null;
            // With OpenLastComplete, the checkout is based on the last complete release, so an
            // incomplete current release does not block it.
            if((oo & OpeningOptions.OpenLastComplete) == OpeningOptions.OpenLastComplete) 
                lastmod = VersionManager.GetLastCompleteRelease(null, d.Id);

            if (lastmod == null && !IsDocumentComplete(d))
            {
                MsgBox.MessageBoxHelper.Get().ShowError(hwnd, "Message.Error.FileNotComplete");
                return false;
            }

            // The working file is made writable before checkout so the editor can save into it.
            FileHelper.SetReadWrite(d.FullPath);

            if (d.IsCheckedOut)
            {
                if (MessageBoxHelper.Get().AskConfirm(hwnd, "Message.Confirm.ForceCheckOut", d.Name) == DialogResult.Yes)
                {
                    d.CheckOut((Stream) null, lastmod, "force chkout");
                }
                else
                {
                    FileSystemManager.DeleteFromFS(d);
                    return false;
                }
            }
            else
            {
                d.CheckOut((Stream) null, lastmod, "memo chkout");
            }

            return true;
        }

        /// <summary>
        /// Puts the file that should be opened at d.FullPath. When hwnd belongs to a WinForms
        /// control on another thread, the whole method reruns on that control's thread through
        /// Invoke and its result is returned. The target is the last complete release when
        /// OpenLastComplete is set, otherwise the current release. Returns false only on cancel or
        /// on a write failure.
        /// </summary>
        static bool PrepareFileOpening(IDocument d, OpeningOptions oo, IntPtr hwnd)
        {
            Console.WriteLine("(!)> Prepare Opening of "+d.Name + " [" + d.Id + "] - " +oo);
            if (hwnd != IntPtr.Zero)
            {
                // Control.FromHandle returns null for handles not owned by a WinForms control, and
                // the method then continues on the current thread.
                Control ctr = Control.FromHandle(hwnd);
                if (ctr != null && ctr.InvokeRequired)
                {
                    // Possible deadlock if two threads are happening here:
                    // - one accessing the file and the other trying to access the GUI 
                    bool res = false;
                    ctr.Invoke(new MethodInvoker(() =>
                    {
                        res = PrepareFileOpening(d, oo, hwnd);
                    }));
                    return res;
                }
            }

            IRelease lastmod = null;
            if ((oo & OpeningOptions.OpenLastComplete) == OpeningOptions.OpenLastComplete)
                lastmod = VersionManager.GetLastCompleteRelease(null, d.Id);

            // Delete the current document so that we do not run the risk to modify the wrong file
            Boolean bug = false;

            // An existing file of a document that is not checked out is compared by disk
            // signature. Equal to the target release means it is reused as is. Equal to an older
            // history release sets bug, so it is overwritten below without asking. Any other
            // signature makes the user choose between the disk version (1), the stored version (2,
            // deleted here so it is rewritten below) or cancel (3).
            if (System.IO.File.Exists(d.FullPath))
            {
                Console.WriteLine("(!)> Full exists: " + d.FullPath);
                if (!d.IsCheckedOut)
                {
                    // check if same file as current release
                    lock (d)
                    {
                        String signature = ((Document)d).GetDiskSignature();
                        if (signature != null && signature == (lastmod ?? d.Release).DocumentSignature)
                        {
                            return true; // the release is already at the right place, memo chk-out
                        }
                        // verify if the same as history
                        foreach (IRelease history in d.ReleaseHistory)
                        {
                            if (history.DocumentSignature == signature)
                            {
                                Trace.WriteLine("(!)> PFO: FileExits and corresponds to rel: [" + history.Id + "] not to doc[" + d.Id + "]");
                                bug = true;
                                break;
                            }
                        }
                    }


                    // ask overwrite
                    if (!bug)
                    {
                        using (SEDialogBox msgBox = new SEDialogBox())
                        {
                            msgBox.Text = LocalizedString.Get("se_confirm");
                            msgBox.AddButton("Button.OpenDiskVersion", Size.Empty, 1);
                            msgBox.AddButton("Button.OpenSEVersion", Size.Empty, 2);
                            msgBox.AddButton("Button.Cancel", Size.Empty, 3);
                            msgBox.Message = LocalizedString.Get("Message.Confirm.Overwrite", d.Name);
                            msgBox.MessageAlign = ContentAlignment.MiddleCenter;
                            msgBox.ShowDialog(hwnd);

                            if (msgBox.SEDialogResult == 3)
                            {
                                return false;
                            }
                            if (msgBox.SEDialogResult == 2)
                            {
                                FileHelper.SetReadWrite(d.FullPath);
                                FileHelper.TrySecureFileDelete(d.FullPath);
                            }
                        }
                    }
                }
                else
                {
                    // While the document is checked out, the file on disk is kept as it is and
                    // only its read-only attribute is cleared.
                    if (FileHelper.IsReadOnly(d.FullPath))
                    {
                        FileHelper.SetReadWrite(d.FullPath);
                    }
                }
            }

            // write the file (overwrite)
            if (bug || !System.IO.File.Exists(d.FullPath))
            {
                Console.WriteLine("(!)> Save On FS: " + d.FullPath + " / " + (lastmod ?? d.Release).Id);
                if (lastmod == null)
                {
                    // SaveOnFS writes the current release, while SaveRelease with an explicit path
                    // writes the last complete one; SaveRelease signals failure with a non-null
                    // error string.
                    if (!d.SaveOnFS())
                    {
                        MessageBoxHelper.Get().ShowError("Message.CannotSaveFile");
                        return false;
                    }
                }
                else if (d.SaveRelease(lastmod, d.FullPath) != null)
                {
                    MessageBoxHelper.Get().ShowError("Message.CannotSaveFile");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports whether the first registered session for this path (case-insensitive) is still
        /// in use. An Office session whose application no longer runs, or a process session whose
        /// process has exited, is removed and reported as closed. Otherwise the answer is the
        /// opposite of FileHelper.IsFileSafe for the path. An entry is removed only right before
        /// leaving the loop, so the enumerator never advances after a change.
        /// </summary>
        public static bool IsDocStillOpen(string path)
        {
            lock (openedDocs)
            {
                if (openedDocs.Count > 0)
                {
                    foreach (KeyValuePair<Object, OpenDocInfo> entry in openedDocs)
                    {
                        if (entry.Value.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                        {
                            bool isOpen = true;
                            if (!(entry.Key is ProcessBag))
                            {
                                OfficeDocumentService serv = OfficeDocumentService.CreateServiceFromFileName(path);
                                if(serv != null)
                                {
                                    isOpen = serv.IsApplicationRunning;
                                }
                            }
                            if (!isOpen)
                            {
                                openedDocs.Remove(entry.Key);
                                break;
                            }
                            if (entry.Key is ProcessBag pb)
                            {
                                if (pb.Process.HasExited || Process.GetProcessById(pb.Process.Id) == null)
                                {
                                    openedDocs.Remove(entry.Key);
                                    return false;
                                }
                            }
                            return !FileHelper.IsFileSafe(path);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a localization key when the requested opening is not allowed, or null when it
        /// is. READ is always required. With no flags besides SendInBackup and OpenLastComplete and
        /// with READ_WRITE held, it returns null early. Example: ReadWrite requested with only READ
        /// gives "Message.ReadWriteRightRequire", while ReadOnly with only READ gives null.
        /// </summary>
        private string CheckPermission(IDocument d, ref OpeningOptions oo)
        {
            Permission permission = PermissionManager.GetPermission(d, m_ps.Local);
            string message = null;
            if (!permission.hasPerm(RightEnum.READ)) // Read mandatory
            {
                return "No.Read_right.on";
            }

            if ((oo & ~OpeningOptions.SendInBackup & ~OpeningOptions.OpenLastComplete) == 0)
            {
                if(permission.hasPerm(RightEnum.READ_WRITE))
                {
                    return null;
                }
            }

            if ((oo & OpeningOptions.ReadWrite) == OpeningOptions.ReadWrite)
            {
                if (!permission.hasPerm(RightEnum.READ) || !permission.hasPerm(RightEnum.READ_WRITE)) message = "Message.ReadWriteRightRequire";
            }
            return message;
        }

        #region Public

        /// <summary>
        /// Entry point for opening either a release (isDoc false) or a document. Permission is
        /// checked first. A release that is not complete is refused, and completeness errors are
        /// only logged and count as incomplete. An incomplete document may fall back to the last
        /// complete release if the user agrees. Releases open on the thread pool, documents through
        /// OpenDocument on the calling thread.
        /// </summary>
        internal void Open(Guid oid, bool isDoc, OpeningOptions oo, IntPtr hwnd)
        {
            IRelease release = null;
            IDocument d;

            if (!isDoc)
            {
                release = m_ds.FindRelease(oid);
                d = release.Document;
            }
            else d = m_ds.LoadDocumentById(oid);

            if (d == null) throw new InvalidOperationException("DocumentIsNull");

            String message = this.CheckPermission(d, ref oo);
            if (message != null)
            {
                MessageBoxHelper.Get().ShowError(
                    hwnd,
                    message,
                    d.Name);
                return;
            }

            if(release != null)
            {
                Boolean isComplete = false;
                try
                {
                    isComplete = IsReleaseComplete(d, release);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("!> IsRlCmpl for " + release.Id + ": " + ex);
                }
                if (!isComplete)
                {
                    MessageBoxHelper.Get().ShowError(hwnd, "Error.ReleaseIncomplete", release.Sequence.ToString());
                    return;
                }
            }
            else if (!IsDocumentComplete(d))
            {
                DialogResult dlgResult = MessageBoxHelper.Get().AskConfirm(hwnd, 
                    "AskFor.OpenLastComplete");
                if (dlgResult == DialogResult.Yes)
                {
                    // Adding OpenLastComplete makes PrepareFileOpening and checkOutDoc work with
                    // the last complete release instead of the incomplete current one.
                    oo |= OpeningOptions.OpenLastComplete;
                }
                else
                {
                    return;
                }
            }
            
            if(release != null)
                AsyncHelper.LaunchInThreadPool(
                    new MethodInvoker(
                        () => OpenRelease(d, release, oo, hwnd)
                        ));
            else
                OpenDocument(d, oo, hwnd);
        }

        /// <summary>
        /// Writes the release to its own location (SaveRelease with a null path) and opens it
        /// read-only without merge sources; save errors not starting with "Error." are shown under
        /// a generic key.
        /// </summary>
        private void OpenRelease(IDocument d, IRelease r, OpeningOptions oo, IntPtr hwnd)
        {
            try
            {
                String error = d.SaveRelease(r,null);
                if (error == null)
                {
                    Debug.WriteLine(string.Format("%%%%%%%%%%%%%% OpenRealease r_id = {0}", r != null ? r.Id + "" : ""));
                    OpenFSObject(r, hwnd, true, false);
                }
                else
                {
                    if (!error.StartsWith("Error."))
                    {
                        Debug.WriteLine("?> Replace error message " + error + " with Error.CannotCreateRelease");
                        error = "Error.CannotCreateRelease";
                    }
                    MessageBoxHelper.Get().ShowError(hwnd, error, r.Document.Name, r.Sequence.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex.Message);
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Refuses documents still open in a tracked session. Unless this peer holds the checkout
        /// or it is forced, it may warn about a conflict and lets TryHandleCheckout choose. A true
        /// result there ends here, since the document is already handled. The file is then
        /// prepared, given the read-only attribute matching the flags, and opened on the thread
        /// pool.
        /// </summary>
        private void OpenDocument(IDocument d, OpeningOptions oo, IntPtr hwnd)
        {
            MethodInvoker mi = null;
            try
            {
                if (IsDocStillOpen(d.FullPath))
                {
                    MsgBox.MessageBoxHelper.Get().ShowError(hwnd, "Message.ReadDocOpen", d.Name, d.FullPath);
                    return;
                }
                // A checkout held by this peer, or any forced checkout, skips the checkout
                // questions and opens with the current flags.
                if (d.IsCheckedOut && (d.IsCheckOutByPeer(m_ps.Local.Id) || d.IsCheckOutForced))
                {
                    //All ok
                }
                else
                {
                    if (d.IsInConflict && DialogBox.ShouldAsk("AskFor.OpenInConflict"))
                    {
                        System.Windows.Forms.IWin32Window h = Windows.WindowsHelper.InternalWin32Window.FromHandle(hwnd);
                        DialogResult result = DialogBox.ShowDialog(
                            h,
                            "AskFor.OpenInConflict",
                            "AskFor.CheckInConfirm",
                            LocalizedString.Get("Message.OpenInConflict"),
                            MessageBoxIcon.Question);
                        // Any answer other than OK to the conflict warning cancels the opening.
                        if (result != DialogResult.OK) return;
                    }

                    if(TryHandleCheckout(d, ref oo, hwnd))
                    {
                        return;
                    }
                }

                if (!PrepareFileOpening(d, oo, hwnd)) return;

                if ((oo & OpeningOptions.ReadOnly) != OpeningOptions.ReadOnly)
                {
                    if (FileHelper.IsReadOnly(d.FullPath))
                    {
                        FileHelper.SetReadWrite(d.FullPath);
                    }
                }
                else
                {
                    FileHelper.SetReadOnly(d.FullPath);
                }

                // The delegate reads oo when it runs on the pool, after TryHandleCheckout may have
                // added ReadOnly, so that change decides the read-only mode of OpenFSObject.
                if (mi == null)
                    mi = new MethodInvoker(delegate
                {
                    bool readOnly = (oo & OpeningOptions.ReadOnly) == OpeningOptions.ReadOnly;
                    Console.Out.WriteLine("%%%%%%%%%%%%%% OpenDocument readonly = {0}, path= {1}",
                        readOnly, 
                        d != null ? d.FullPath : "" );
                    OpenFSObject(d, hwnd, readOnly, (oo & OpeningOptions.OpenWith) == OpeningOptions.OpenWith);
                });

                AsyncHelper.LaunchInThreadPool(mi);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(ex.Message);
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Chooses between checking out, opening read-only and cancelling, from the flags or, when
        /// neither ReadWrite nor ReadOnly is set, from a dialog. Returns true when the opening was
        /// fully handled here (checked out and opened, or cancelled) and false when the caller
        /// should continue read-only. The checkout button is offered only with READ_WRITE and no
        /// conflict, e.g. a READ-only user sees just Readonly and Cancel.
        /// </summary>
        private bool TryHandleCheckout(IDocument d, ref OpeningOptions oo, IntPtr hwnd)
        {
            int choice;
            if ((oo & OpeningOptions.ReadWrite) == OpeningOptions.ReadWrite)
                choice = 1;
            else if ((oo & OpeningOptions.ReadOnly) == OpeningOptions.ReadOnly)
                choice = 0;
            else
            {
                var items = new Dictionary<string, Object>();
                items.Add("Button.Readonly", 0);
                Permission perm = PermissionManager.GetPermission(d.Id, Com.EltaNex.Common.Global.Data.PeerId);
                if (perm.hasPerm(RightEnum.READ_WRITE) && !d.IsInConflict)
                    items.Add("Button.Checkout", 1);
                items.Add("Button.Cancel", 2);

                choice = (int)
                    MsgBox.MessageBoxHelper.Get().ShowMessageBox(
                                  hwnd,
                                  LocalizedString.Get("Message.Open.Document", d.Name),
                                  LocalizedString.Get("se_confirm"),
                                  items,
                                  MessageBoxIcon.Question, null);
            }

            switch (choice)
            {
                // The checkout path opens the document writable right here on the calling thread;
                // it returns true even when checkOutDoc fails, so the caller stops either way.
                case 1:
                    //check-out
                    if (checkOutDoc(d, oo, hwnd))
                        OpenFSObject(d, hwnd, false, (oo & OpeningOptions.OpenWith) == OpeningOptions.OpenWith);
                    return true;

                case 2: // cancel
                    return true;

                // Read-only is forced into the flags and ReadWrite cleared, so the caller's later
                // steps set the read-only attribute and open without editing.
                case 0:
                    //only read-only
                    oo |= OpeningOptions.ReadOnly;
                    oo &= ~OpeningOptions.ReadWrite;
                    return false;
                // Any other dialog result makes the caller continue with the flags unchanged.
                default: return false;
            }
        }

        #endregion Public
    }
}
