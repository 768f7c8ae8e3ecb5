/*
 * Drives document actions from the user interface over a shared document service: opening in
 * several modes, printing, check-in, undo check-out, adding a file as a new version, renaming,
 * merging and deleting releases, and adding or removing search index entries. DocumentLogic takes
 * the service once at construction, and each public method loads documents or releases from it by
 * Guid, skipping ids that resolve to null. Work that shows viewers or merges is handed to
 * DocumentUIHelper. Printing runs in the nested PrinterClass on its own thread. Other background
 * work goes to the thread pool or to delegate BeginInvoke when an async flag is set. Feedback goes
 * through MessageBoxHelper with localized message keys, and the object returns a null lifetime
 * lease so a remote reference to it stays valid.
 */
namespace UILogic
{
    using System;
    using DocumentCharacteristics = SEInterfaces.DocCharact;
    using ReleaseCharacteristics = SEInterfaces.RelCharact;
    using Com.EltaNex.Common.DocumentService;
    using Com.EltaNex.Common.Global;
    using Com.EltaNex.Common.Localization;
    using Com.EltaNex.Common.CalneDex;
    using Com.EltaNex.Common.CalneDex.SearchEngine;
    using Com.EltaNex.Common.ToolBox;
    using CustomUIControls;
    using Printer;
    using SEInterfaces;
    using SEInterfaces.MsgBox;
    using SEInterfaces.Remotable;
    using SEInterfaces.UILogic;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using Windows;

    /// <summary>
    /// Derives from MarshalByRefObject so callers in another application domain get a proxy to this
    /// instance rather than a copy; the internal constructor means instances are made only inside
    /// this assembly.
    /// </summary>
    public class DocumentLogic : MarshalByRefObject, IDocumentLogic
    {
        /// <summary>
        /// Lower-case extensions, each with its leading dot, matched by IsImageExtension; such
        /// files can be printed by drawing the image when no printto shell association exists.
        /// </summary>
        private readonly string[] ImagesExtenstions = new string[] { ".jpg", ".png", ".jpeg", ".gif", ".ico" };
        private readonly IDocumentService m_ds;
        internal DocumentLogic()
        {
            // The single service instance is taken once here and shared by every method and by
            // each PrinterClass created from this object.
            m_ds = DocumentServiceSingleton.Get();
        }

        /// <summary>
        /// Also used before check-in, undo check-out and printing to refuse work on a file that is
        /// still open.
        /// </summary>
        public bool IsDocStillOpen(string path)
        {
            return DocumentUIHelper.IsDocStillOpen(path);
        }
        public void OpenDocumentReadOnly(IntPtr hwnd, Guid documentId, bool async)
        {
            // A new helper for each call, with a null close callback.
            DocumentUIHelper odr = new DocumentUIHelper(this, null);
            // When async is set the open runs on a thread-pool thread and this method returns at
            // once, before the document is opened.
            if (async)
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object c) { odr.Open(documentId, true, OpeningOptions.ReadOnly, hwnd); });
            else
                odr.Open(documentId, true, OpeningOptions.ReadOnly, hwnd);
        }
        public void OpenWith(IntPtr hwnd, Guid documentId)
        {
            DocumentUIHelper odr = new DocumentUIHelper(this, null);
            // Always synchronous; passes true like the read-only and read-write paths, while
            // OpenDocumentOrRelease passes the negation of isRelease, so true here goes with a
            // document id.
            odr.Open(documentId, true, OpeningOptions.OpenWith, hwnd);
        }
        public void DeleteFromIndex(IntPtr handle, Guid[] dids, bool isDoc)
        {
            #region The removing is always done synchronously.
            // Null or empty input does nothing.
            if (dids == null || dids.Length == 0)
                return;
            foreach (Guid did in dids)
            {
                // isDoc applies to the whole array: every id is treated as a document, or every id
                // as a release.
                if (isDoc)
                {
                    // Documents are removed by id without being loaded first, so no lookup in the
                    // service takes place on this branch.
                    SearchClientFactory.Intance.DeleteDocument(did);
                }
                else
                {
                    // Release ids the service cannot find are skipped and never passed to the
                    // index client.
                    IRelease rel = m_ds.FindRelease(did);
                    if (rel == null)
                        continue;
                    SearchClientFactory.Intance.DeleteRelease(did);
                }
            }
            #endregion
        }
        public void AddToIndex(IntPtr handle, Guid[] dids, bool isDoc)
        {
            if (dids == null || dids.Length == 0)
                return;
            #region The adding is always done synchronously.
            foreach (Guid did in dids)
            {
                if (isDoc)
                {
                    // Unknown ids and documents that DocumentUIHelper reports as incomplete are
                    // skipped, together with all their releases.
                    IDocument doc = m_ds.LoadDocumentById(did);
                    if (doc == null)
                        continue;
                    if (!DocumentUIHelper.IsDocumentComplete(doc))
                        continue;
                    // Each test masks Characteristics and compares with the full flag value, so a
                    // flag counts as set only when all of its bits are on.
                    bool isStopwordSet = (doc.Characteristics & DocumentCharacteristics.StopWordRecognitionAR) == DocumentCharacteristics.StopWordRecognitionAR;
                    bool isStemmingSet = (doc.Characteristics & DocumentCharacteristics.StemmingAR) == DocumentCharacteristics.StemmingAR;
                    // Indexing happens when the entry is missing or when neither flag is set.
                    // Example: already indexed, stopword set, stemming clear gives false || (false
                    // && true) = false, so no call is made.
                    if (!SearchClientFactory.Intance.IsIndexed(doc) || (!isStopwordSet && !isStemmingSet))
                        SearchClientFactory.Intance.Index(doc);
                    // Releases are checked even when the document itself needed no indexing.
                    foreach (IRelease rel in doc.ReleaseHistory)
                    {
                        bool isStopwordSetRel = (rel.Characteristics & ReleaseCharacteristics.StopWordRecognitionAR) == ReleaseCharacteristics.StopWordRecognitionAR;
                        bool isStemmingSetRel = (rel.Characteristics & ReleaseCharacteristics.StemmingAR) == ReleaseCharacteristics.StemmingAR;

                        // Only live versions are indexed, whether they are missing from the index
                        // or lack both analysis flags.
                        if (!rel.IsDeleted && (!SearchClientFactory.Intance.IsIndexed(rel) || (!isStopwordSetRel && !isStemmingSetRel)))
                            SearchClientFactory.Intance.Index(rel);
                    }
                }
                else
                {
                    // A single release follows the same missing-or-no-flag rule as the document
                    // branch.
                    IRelease rel = m_ds.FindRelease(did);
                    if (rel == null)
                        continue;
                    bool isStopwordSet = (rel.Characteristics & ReleaseCharacteristics.StopWordRecognitionAR) == ReleaseCharacteristics.StopWordRecognitionAR;
                    bool isStemmingSet = (rel.Characteristics & ReleaseCharacteristics.StemmingAR) == ReleaseCharacteristics.StemmingAR;
                    if (!SearchClientFactory.Intance.IsIndexed(rel) || (!isStopwordSet && !isStemmingSet))
                        SearchClientFactory.Intance.Index(rel);
                }
            }
            #endregion
        }
        public bool CanPrint(Guid documentId)
        {
            // Returns false for an unknown id; images are printable without any association, other
            // files only if their extension registers the printto verb.
            bool retVal = false;
            IDocument doc = m_ds.LoadDocumentById(documentId);
            if (doc != null)
            {
                if (IsImageExtension(doc.Name))
                    retVal = true;
                else
                {
                    // The out value returned by SupportVerb is not needed here.
                    string dummy;
                    // Path.GetExtension keeps the dot, e.g. "report.pdf" gives ".pdf", the form
                    // SupportVerb is given here.
                    retVal = FileAssociationHelper.SupportVerb(Path.GetExtension(doc.Name), new string[] { "printto" }, out dummy);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Carries everything one print job needs so Print can serve as a parameterless thread
        /// start; it also keeps the loaded document and chosen printer for the page handler.
        /// </summary>
        private class PrinterClass
        {
            private IDocument m_doc;
            private readonly IDocumentService m_ds;
            private readonly IntPtr ownerhandle;
            private readonly Guid documentId;
            private readonly IDocumentLogic documentLogic;
            /// <summary>
            /// Set from IsInSEFolder just before the shell print starts and read in p_Exited to
            /// decide whether the printed file is removed once the printing process ends.
            /// </summary>
            private bool delete;
            /// <summary>
            /// Printer chosen by the user; null or empty means nothing is printed.
            /// </summary>
            private string m_printerName;

            public PrinterClass(IDocumentService m_ds, IntPtr ownerhandle, Guid documentId, IDocumentLogic documentLogic)
            {
                this.m_ds = m_ds;
                this.ownerhandle = ownerhandle;
                this.documentId = documentId;
                this.documentLogic = documentLogic;
                delete = false;
            }

            /// <summary>
            /// Makes the file writable, then securely deletes it; a missing file is ignored and
            /// failures are only traced, since this runs from event handlers with no caller to
            /// report to.
            /// </summary>
            private void Delete(string fileName)
            {
                // Locking the instance serializes deletes between the process Exited handler and
                // the page handler of the same job.
                lock (this)
                {
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            FileHelper.SetReadWrite(fileName);
                            FileHelper.SecureFileDelete(fileName);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("Error after print : " + e);
                        }
                    }
                }
            }

            private void p_Exited(object sender, EventArgs e)
            {
                if (delete)
                {
                    // The sender is the Process started in Print, whose StartInfo still names the
                    // document file that was printed.
                    Process p = sender as Process;
                    if (p != null)
                    {
                        string fileName = p.StartInfo.FileName;
                        Delete(fileName);
                    }
                }
            }
            public void Print()
            {
                try
                {
                    // CanPrint loads the document by itself; it is loaded again below for this
                    // job.
                    if (documentLogic.CanPrint(documentId))
                    {
                        m_doc = m_ds.LoadDocumentById(documentId);
                        // An open file is refused first, then an incomplete one; each case only
                        // alerts the user and ends the job.
                        if (DocumentUIHelper.IsDocStillOpen(m_doc.FullPath))
                            MessageBoxHelper.Get().ShowAlert(ownerhandle, "Message.PrintDocOpen", m_doc.Name);
                        else if (!DocumentUIHelper.IsDocumentComplete(m_doc))
                            MessageBoxHelper.Get().ShowAlert(ownerhandle, "Message.Error.FileNotComplete", m_doc.Name);
                        else
                        {
                            string output;
                            // found is true when the extension registers printto, and then the
                            // shell path is taken even for image files.
                            bool found = FileAssociationHelper.SupportVerb(Path.GetExtension(m_doc.Name), new string[] { "printto" }, out output);

                            // The printer dialog is shown with the owner window as parent, on the
                            // worker thread started by DocumentLogic.Print.
                            m_printerName = PrinterManager.GetPrinter(WindowsHelper.InternalWin32Window.FromHandle(ownerhandle));
                            if (!string.IsNullOrEmpty(m_printerName))
                            {
                                string fileName = m_doc.FullPath;
                                // A document whose file is not on disk is written out first so
                                // both print paths have a file to read.
                                if (!File.Exists(fileName))
                                    m_doc.SaveOnFS();

                                if (found)
                                {
                                    // Only a file inside the SE folder is deleted after printing;
                                    // a file elsewhere stays.
                                    delete = m_doc.IsInSEFolder();
                                    ProcessStartInfo psi = new ProcessStartInfo();
                                    psi.FileName = fileName;
                                    psi.Verb = "printto";
                                    // The printto verb takes the printer name as its argument; the
                                    // quotes keep a name with spaces as one argument.
                                    psi.Arguments = string.Format("\"{0}\"", m_printerName);
                                    psi.CreateNoWindow = true;
                                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                                    // Shell verbs need UseShellExecute; ErrorDialog lets the shell
                                    // report a failed launch itself.
                                    psi.UseShellExecute = true;
                                    psi.ErrorDialog = true;
                                    // Process.Start can return null when the shell hands the file
                                    // to an already running process; then no Exited handler is
                                    // attached and the file is not deleted.
                                    Process p = Process.Start(psi);
                                    if (p != null)
                                    {
                                        // Exited is raised only when EnableRaisingEvents is true.
                                        p.EnableRaisingEvents = true;
                                        p.Exited += p_Exited;
                                    }
                                }
                                else if (documentLogic.IsImageExtension(m_doc.Name))
                                {
                                    // Images without a printto association are drawn with
                                    // System.Drawing; the handler never sets HasMorePages, so each
                                    // image prints on a single page.
                                    System.Drawing.Printing.PrintDocument pdoc = new System.Drawing.Printing.PrintDocument();
                                    pdoc.PrinterSettings.PrinterName = m_printerName;
                                    pdoc.PrintPage += pdoc_PrintPage;
                                    pdoc.Print();
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // Errors on this thread are shown to the user because there is no caller to
                    // throw to.
                    MessageBoxHelper.Get().ShowError(ownerhandle, e.ToString());
                }
            }

            void pdoc_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
            {
                try
                {

                    // The image is drawn at the top-left corner of the margin area, with no
                    // scaling applied here.
                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(m_doc.FullPath))
                    {
                        float x = e.MarginBounds.Left;
                        float y = e.MarginBounds.Top;
                        e.Graphics.DrawImage(img, x, y);
                    }
                    // The image file is deleted after drawing only when it lives in the SE folder,
                    // like the shell path which checks IsInSEFolder.
                    if (m_doc.IsInSEFolder())
                        Delete(m_doc.FullPath);
                }
                catch (Exception exc)
                {
                    MessageBoxHelper.Get().ShowError(ownerhandle, exc, true);
                }
            }
        }

        /// <summary>
        /// Returns at once; the job runs on a new dedicated thread, and its dialogs use ownerhandle
        /// as parent.
        /// </summary>
        public void Print(Guid documentId, IntPtr ownerhandle)
        {
            PrinterClass pc = new PrinterClass(m_ds, ownerhandle, documentId, this);
            System.Threading.Thread t = new System.Threading.Thread(new ThreadStart(pc.Print));
            t.Start();
        }

        #region check-in
        /// <summary>
        /// In async mode errors are caught and shown by message box; in sync mode they reach the
        /// caller.
        /// </summary>
        public void CheckIn(IList<Guid> documentsId, bool async, IntPtr ownerHanlder)
        {
            MethodInvoker del = delegate
            {
                try
                {
                    CheckIn(documentsId, ownerHanlder);
                }
                catch (Exception e)
                {
                    MessageBoxHelper.Get().ShowError(ownerHanlder, e.Message);
                }
            };
            // BeginInvoke on the delegate runs it on a thread-pool thread and returns at once; the
            // delegate catches its own exceptions.
            if (async)
                del.BeginInvoke(null, null);
            else
                CheckIn(documentsId, ownerHanlder);
        }

        /// <summary>
        /// Every document is validated before any is checked in: the first one still open or
        /// failing IsFileSafe alerts and stops the whole batch, so none is checked in. Unknown ids
        /// are skipped silently.
        /// </summary>
        private void CheckIn(IEnumerable<Guid> documentsId, IntPtr ownerHandle)
        {
            List<IDocument> checkInList = new List<IDocument>();
            foreach (Guid did in documentsId)
            {
                IDocument document = m_ds.LoadDocumentById(did);
                if (document != null)
                {
                    if (IsDocStillOpen(document.FullPath) || !FileHelper.IsFileSafe(document.FullPath))
                    {
                        MessageBoxHelper.Get().ShowAlert(ownerHandle, "Message.DocOptionUnavailable", document.Name);
                        return;
                    }
                    checkInList.Add(document);
                }
            }
            // One message serves the whole batch, starting from "_"; the description label appears
            // only for two or more documents, e.g. a count of 1 passes an empty description.
            string msg = GetCheckInMessage("_", ownerHandle, checkInList.Count < 2 ? string.Empty : LocalizedString.Get("Label.MsgCheckIn"));

            if (msg == null) // user-cancelled
                return;
            // Each document is checked in with the shared message and ask4Msg false, so no further
            // dialog appears per document.
            foreach (IDocument document in checkInList)
            {
                CheckIn(document, false, msg, ownerHandle);
            }
        }
        /// <summary>
        /// Overload with an empty description.
        /// </summary>
        private static string GetCheckInMessage(string defaultMsg, IntPtr ownerHandle)
        {
            return GetCheckInMessage(defaultMsg, ownerHandle, string.Empty);
        }


        /// <summary>
        /// Returns the entered message, or null when the editor is closed with anything other than
        /// OK.
        /// </summary>
        private static string GetCheckInMessage(string defaultMsg, IntPtr ownerHandle, string description)
        {
            /* For WinForms modal dialog */
            if (ownerHandle != IntPtr.Zero)
            {
                // From a worker thread with a WinForms owner, the call is marshalled to the
                // owner's UI thread with Invoke and blocks until the dialog closes.
                Control parent = Control.FromHandle(ownerHandle);
                if (parent != null && parent.InvokeRequired)
                {
                    string res = null;
                    parent.Invoke(new MethodInvoker(delegate { res = GetCheckInMessage(defaultMsg, ownerHandle); }));
                    return res;
                }
            }

            bool invalidMsg = true;
            string msg = null;
            // The editor reopens until the message fits: an empty entry becomes "_", and more than
            // 255 characters shows an error and loops again. Example: 300 characters repeats, 255
            // returns.
            do
            {
                using (MessageEditor me = new MessageEditor())
                {
                    me.Description = description;
                    me.DefaultMessage = defaultMsg;
                    // TopMost, Activate and StartFlash bring the editor forward and draw the
                    // user's eye to it.
                    me.TopMost = true;
                    me.Title = LocalizedString.Get("Title.MessageBox.CheckIn");
                    me.Activate();
                    me.StartFlash(true);
                    WindowsHelper.ShowDialog(me, ownerHandle);
                    if (me.DialogResult != DialogResult.OK)
                        return null;
                    msg = me.Message;
                    if (string.IsNullOrEmpty(msg))
                        msg = "_";
                }
                if (msg.Length > 255)
                    MessageBoxHelper.Get().ShowError(ownerHandle, "Error.Message.TooLong");
                else
                    invalidMsg = false;
            } while (invalidMsg);

            return msg;
        }
        /// <summary>
        /// Null defaultMessage becomes a localized text with the current time; ask4Msg lets the
        /// user edit the message first, and a cancel there returns without checking in. Throws
        /// FileNotFoundException when the working file is missing.
        /// </summary>
        internal static void CheckIn(IDocument document, bool ask4Msg, string defaultMessage, IntPtr ownerHandle)
        {
            Assert.IsValid(document, "d");
            string msg = defaultMessage;
            if (defaultMessage == null)
            {
                msg = LocalizedString.Get("checkin_msg", DateTime.Now);
            }
            string working = msg;
            if (!File.Exists(document.FullPath))
                throw new FileNotFoundException("file_not_checkout");
            // Equal MD5 of the working file and the current release's signature means unchanged
            // content, so only an alert is shown and no release is created.
            if (MD5Signature.Process(document.FullPath) == document.Release.DocumentSignature)
            {
                MessageBoxHelper.Get().ShowAlert(ownerHandle, "Message.Doc.NoChange", document.Name);
                return;
            }
            if (ask4Msg)
            {
                working = GetCheckInMessage(working, ownerHandle);
                if (working == null) // user-cancelled
                    return;
            }
            // The file was checked to exist above, so OpenOrCreate opens it; the stream is handed
            // to the document's CheckIn.
            using (FileStream fs = new FileStream(document.FullPath, FileMode.OpenOrCreate))
            {
                document.CheckIn(fs, working);
                fs.Close();
            }

            // Reached only after a check-in; cancel or unchanged content returns earlier and keeps
            // the working file.
            FileSystemManager.DeleteFromFS(document);
        }
        #endregion
        /// <summary>
        /// The close callback goes to the helper; async runs the merge through delegate
        /// BeginInvoke, otherwise on the calling thread.
        /// </summary>
        public void MergeReleases(IList<IRelease> releases, bool async, IntPtr hwnd, AfterCloseCallBack closeCallBack)
        {
            DocumentUIHelper odr = new DocumentUIHelper(this, closeCallBack);
            MethodInvoker mi = delegate
            {
                odr.MergeReleases(releases, hwnd);
            };
            if (async)
                mi.BeginInvoke(null, null);
            else
                mi.Invoke();
        }

        public void MergeReleases(IList<IRelease> releases, bool async, IntPtr hwnd)
        {
            MergeReleases(releases, async, hwnd, null);
        }

        /// <summary>
        /// Remote releases are mapped to local ones by id; nulls and ids the service cannot find
        /// are dropped, and the merge runs with what remains, possibly an empty list.
        /// </summary>
        public void MergeReleases(IList<IRemoteRelease> remoteReleases, bool async, IntPtr hwnd)
        {
            List<IRelease> releases = new List<IRelease>();
            foreach (IRemoteRelease remoteRelease in remoteReleases)
            {
                if (remoteRelease != null)
                {
                    IRelease rel = m_ds.FindRelease(remoteRelease.Id);
                    if (rel != null)
                        releases.Add(rel);
                }
            }
            MergeReleases(releases, async, hwnd, null);
        }

        /// <summary>
        /// Only a document that exists and is not deleted is handled. A release qualifies when
        /// found, its Sequence is above 0 and it is not the document's current release. With none
        /// qualifying an error is shown; otherwise one confirmation covers all. Exceptions are
        /// shown, not thrown.
        /// </summary>
        public void DeleteReleases(Guid did, IList<Guid> releasesId, IntPtr hwnd)
        {
            try
            {
                IDocument doc = m_ds.LoadDocumentById(did);
                if (doc != null && !doc.IsDeleted)
                {
                    List<IRelease> toDelete = new List<IRelease>();
                    foreach (Guid rid in releasesId)
                    {
                        IRelease rel = m_ds.FindRelease(rid);
                        if (rel != null && rel.Sequence > 0 && doc.ReleaseId != rel.Id)
                            toDelete.Add(rel);
                    }
                    if (toDelete.Count > 0)
                    {
                        DialogResult ret = MessageBoxHelper.Get().AskConfirm(hwnd, "se_confirm_msg");
                        if (ret == DialogResult.Yes)
                        {
                            foreach (IRelease rel in toDelete)
                                rel.Delete();
                        }
                    }
                    else
                    {
                        MessageBoxHelper.Get().ShowError(hwnd, "Error.DeleteReleases");
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxHelper.Get().ShowError(hwnd, e.Message);
            }
        }

        /// <summary>
        /// Méthode permettant de fusionner n release (tous du même doc).
        /// </summary>
        /// <param name="document">document cible</param>
        /// <param name="async">lancement asynchrone possible</param>
        public void MergeDocument(IDocument document, bool async)
        {
            // No owner window and no close callback.
            MergeDocument(document, async, IntPtr.Zero, null);
        }
        /// <summary>
        /// Méthode permettant de fusionner n release (tous du même doc).
        /// </summary>
        /// <param name="document">document cible</param>
        /// <param name="async">lancement asynchrone possible</param>
        /// <param name="hwnd">handle de la fenetre parent</param>
        public void MergeDocument(IDocument document, bool async, IntPtr hwnd, AfterCloseCallBack closeCallBack)
        {
            DocumentUIHelper odr = new DocumentUIHelper(this, closeCallBack);
            MethodInvoker mi = delegate
            {
                odr.MergeDocument(document, hwnd);
            };
            if (async)
                mi.BeginInvoke(null, null);
            else
                mi.Invoke();
        }

        /// <summary>
        /// Méthode permettant de fusionner n release (tous du même doc).
        /// </summary>
        /// <param name="document">document cible</param>
        /// <param name="async">lancement asynchrone possible</param>
        /// <param name="hwnd">handle de la fenetre parent</param>
        public void MergeDocument(IRemoteDocument document, bool async, IntPtr hwnd)
        {
            // Null or unknown remote documents are ignored without a message.
            if (document != null)
            {
                IDocument doc = m_ds.LoadDocumentById(document.Id);
                if (doc != null)
                    MergeDocument(doc, async, hwnd, null);
            }
        }

        public void OpenForModification(Guid documentId, bool async)
        {
            OpenForModification(documentId, async, IntPtr.Zero, null);
        }

        public void OpenForModification(Guid documentId, bool async, IntPtr hwnd, AfterCloseCallBack closeCallBack)
        {
            DocumentUIHelper odr = new DocumentUIHelper(this, closeCallBack);
            // Opens in ReadWrite mode on a thread-pool thread or on the caller's thread.
            if (async)
                ThreadPool.QueueUserWorkItem(delegate { odr.Open(documentId, true, OpeningOptions.ReadWrite, hwnd); });
            else
                odr.Open(documentId, true, OpeningOptions.ReadWrite, hwnd);
        }

        /// <summary>
        /// The id is a document id unless isRelease is set; OpeningOptions.Unknown leaves the
        /// opening mode to the helper.
        /// </summary>
        public void OpenDocumentOrRelease(IntPtr hwnd, Guid cid, bool backgroundProcess, bool isRelease, AfterCloseCallBack afterCloseCallBack, UIErrorTrappedCallBack errorTrappedCallBack)
        {
            DocumentUIHelper odr = new DocumentUIHelper(this, afterCloseCallBack);
            if (backgroundProcess)
                ThreadPool.QueueUserWorkItem(delegate { odr.Open(cid, !isRelease, OpeningOptions.Unknown, hwnd); });
            else
                odr.Open(cid, !isRelease, OpeningOptions.Unknown, hwnd);
        }
        public void OpenDocumentOrRelease(Guid cid, bool backgroundProcess, bool isRelease, AfterCloseCallBack afterCloseCallBack, UIErrorTrappedCallBack errorTrappedCallBack)
        {
            OpenDocumentOrRelease(IntPtr.Zero, cid, backgroundProcess, isRelease, afterCloseCallBack, errorTrappedCallBack);
        }

        public void ForczalreTixhronization(List<Guid> dids, IntPtr ownerHandle)
        {
            // The whole id list goes to the document service in one call; no dialog is shown here.
            m_ds.AskForSynchronizationFor(dids);
        }

        public bool Rename(Guid did, string name)
        {
            bool retVal = false;
            // Checks run before the document is loaded: the trimmed name must be a valid path name
            // and the name must not end in .lnk; each failure throws with a localized message.
            Assert.IsValid(name);
            string trimmedName = name.Trim();
            if (!StringUtilities.IsValidPathName(trimmedName))
                throw new Exception(LocalizedString.Get("Message.document_name_invalid"));
            if (name.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception(LocalizedString.Get("Error.ShortcutsNotAllowed"));
            }
            IDocument doc = m_ds.LoadDocumentById(did);
            try
            {
                if (doc != null)
                {
                    // The duplicate check is skipped when the new name equals the old one ignoring
                    // case, so a case-only rename such as report.doc to Report.doc goes through;
                    // otherwise an existing name in the same folder throws.
                    if (string.Compare(doc.Name, trimmedName, true) != 0 && m_ds.FileExists(trimmedName, doc.FolderId))
                        throw new Exception(LocalizedString.Get("Message.duplicate_filename", trimmedName, doc.Name));
                    doc.Name = trimmedName;
                    doc.CommitChanges();
                    retVal = true;
                }
            }
            catch (Exception)
            {
                // Any failure, the duplicate check included, aborts pending changes before
                // rethrowing so the name set above is not kept. The method returns false only for
                // an unknown id.
                if (doc != null)
                    doc.AbortChanges();
                throw;
            }
            return retVal;
        }

        #region Some UI stuff
        /// <summary>
        /// One confirmation covers the list. Documents are processed in order, and the first one
        /// still open stops with false, leaving earlier ones already undone and later ones
        /// untouched.
        /// </summary>
        public bool UndoCheckOut(IList<Guid> dids, IntPtr ownerHandle)
        {
            if (MessageBoxHelper.Get().AskConfirm(ownerHandle, "list_doc_checkout_cancel") == DialogResult.Yes)
            {
                foreach (Guid did in dids)
                {
                    IDocument doc = m_ds.LoadDocumentById(did);
                    if (doc != null)
                    {
                        if (IsDocStillOpen(doc.FullPath))
                        {
                            MessageBoxHelper.Get().ShowAlert(ownerHandle, "Message.UndoCheckOutDocOpen",
                                                             doc.Name);
                            return false;
                        }
                        doc.UndoCheckOut();
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// An open or unsafe file shows info and returns false; otherwise returns true whether the
        /// user confirms or declines, and also for an unknown id.
        /// </summary>
        public bool UndoCheckOut(Guid did, IntPtr ownerHandle)
        {
            IDocument document = m_ds.LoadDocumentById(did);
            if (document != null)
            {
                if (!FileHelper.IsFileSafe(document.FullPath) || IsDocStillOpen(document.FullPath))
                {
                    MessageBoxHelper.Get().ShowInfo(ownerHandle, "Message.UndoCheckOutDocOpen", document.Name);
                    return false;
                }
                if (MessageBoxHelper.Get().AskConfirm(ownerHandle, "doc_checkout_cancel", document.Name) == DialogResult.Yes)
                {
                    document.UndoCheckOut();
                }
            }
            return true;
        }

        /// <summary>
        /// Makes exactly one external file the new release of a document. Every refusal or cancel
        /// returns false; other exceptions are traced and rethrown.
        /// </summary>
        public bool AddFilesAsNewVersions(Guid did, IList<string> files, IntPtr ownerHandle)
        {
            if (files == null || files.Count == 0)
                return false;
            IDocument document = m_ds.LoadDocumentById(did);
            if (document == null)
                return false;
            try
            {
                // The document must be early or already checked out; Assert.IsValid is given this
                // condition.
                Assert.IsValid(document.IsEarly || document.IsCheckedOut, "Invalid folder");
                if (!File.Exists(files[0]))
                    return false;
                // Refused when IsCheckOutByPeer is true for Data.PeerId.
                if (document.IsCheckOutByPeer(Data.PeerId))
                {
                    MessageBoxHelper.Get().ShowError(ownerHandle, "Message.DocModifOptionUnavailable");
                    return false;
                }
                if (files.Count > 1)
                {
                    MessageBoxHelper.Get().ShowError(ownerHandle,
                                               "Message.AddOnlyOneRelease",
                                               files[0], document.Name);
                    return false;
                }
                DialogResult ret = MessageBoxHelper.Get().AskConfirm(ownerHandle, "Message.AddFileAsNewVersion",
                                                     files[0], document.Name);
                // Cancel, No and Abort all count as refusal.
                if (ret == DialogResult.Cancel || ret == DialogResult.No || ret == DialogResult.Abort)
                    return false;
                string msg = GetCheckInMessage(LocalizedString.Get("checkin_msg", DateTime.Now), ownerHandle);
                if (msg == null)
                    return false;
                string file = files[0];
                // The file is checked again after the dialogs, as time has passed since the first
                // check.
                if (!File.Exists(file))
                    return false;
                // Extensions must match ignoring case, e.g. a.DOCX onto report.docx is accepted,
                // a.pdf is not.
                if (string.Compare(Path.GetExtension(file), Path.GetExtension(document.Name), true) != 0)
                {
                    MessageBoxHelper.Get().ShowAlert(ownerHandle, "Message.Error.ExtensionDifferent", new string[] { file, document.Name });
                    return false;
                }
                // The document is checked out for writing before the check-in; a false result ends
                // the operation.
                if (!DocumentUIHelper.checkOutDoc(document, OpeningOptions.ReadWrite, ownerHandle))
                    return false;
                // FileShare.ReadWrite lets the file be read even while another program holds it
                // open for writing.
                FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                try
                {
                    document.CheckIn(fs, msg, true);
                }
                finally
                {
                    if (fs != null)
                        fs.Dispose();
                }
                // A document outside the SE folder whose path differs from the source file gets
                // the new content written to its own path; an IOException there is reported as
                // file in use. A document inside the SE folder has its working copy securely
                // deleted instead.
                if (!document.IsInSEFolder() && string.Compare(document.FullPath, file, true) != 0)
                {
                    try
                    {
                        document.SaveOnFS();
                    }
                    catch (IOException e)
                    {
                        Trace.WriteLine("UpdFInNewVer: " + e);
                        MessageBoxHelper.Get().ShowError(ownerHandle, "Message.File.InUse", new string[] { document.Name });
                    }
                }
                else if (document.IsInSEFolder() && File.Exists(document.FullPath))
                {
                    try
                    {
                        FileHelper.SecureFileDelete(document.FullPath);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("UpdFInNewVer: " + e);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("+FAsNwV : " + e);
                throw;
            }
        }
        /// <summary>
        /// Lower-casing makes the match case-insensitive: photo.JPG gives .jpg and matches, while a
        /// name without extension gives an empty string and false. The loop stops at the first
        /// match.
        /// </summary>
        public bool IsImageExtension(string fileName)
        {
            bool b = false;
            if (!string.IsNullOrEmpty(fileName))
            {
                string extension = Path.GetExtension(fileName).ToLower();
                if (!string.IsNullOrEmpty(extension))
                {
                    for (int i = 0; i < ImagesExtenstions.Length && !b; i++)
                    {
                        b = extension == ImagesExtenstions[i];
                    }
                }
            }
            return b;
        }
        #endregion

        /// <summary>
        /// A null lease keeps the remoted object alive as long as its application domain, so
        /// clients never lose it to lease expiry.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
