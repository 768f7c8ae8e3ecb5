/*
 * Runs shell-extension context menu verbs against remote groups, folders, documents, releases and
 * recycle bins. ExecuteVerb is the entry point: for "new" it first shows the shell "New" submenu
 * on the calling thread, and shMenu_ShellItemCreated later imports the item that submenu creates.
 * For every verb, ExecuteVerb then queues InternalExecuteVerb through an asynchronous delegate
 * call, and that method picks one handler by the verb string. All handlers share one static
 * SERemoteHelper, reached through properties typed as its different interfaces. Most handlers read
 * the selection from arg.Children and fall back to the container node when nothing is selected.
 * Exceptions from dispatched handlers end in an error message box.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using Com.EltaNex.Common.ToolBox;
using System.Windows.Forms;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTixWinExplorer.Helper.Forms;
using SEInterfaces.Remotable;
using SEInterfaces.UILogic;
using GalleNia.EZNamespaceExtensions;
using static global::Windows.WindowsHelper;

#endregion

namespace ZalreTixWinExplorer.Helper.Menu
{
    public static class MenuItemActionExecutor
    {
        /// <summary>
        /// Set once in the static constructor and never replaced. Every service property below
        /// returns this same object, so all remote calls go through one helper.
        /// </summary>
        private static readonly SERemoteHelper remoteHelper;

        /// <summary>
        /// Runs before the first use of any member. If SERemoteHelper.Get throws here, the type
        /// fails to initialize and every later call into this class fails as well.
        /// </summary>
        static MenuItemActionExecutor()
        {
            remoteHelper = SERemoteHelper.Get();
        }

        #region Helper's properties

        /// <summary>
        /// The service properties return remoteHelper itself, typed as a different interface each.
        /// This only compiles because SERemoteHelper implements each of those interfaces.
        /// </summary>
        private static IRemoteGlobalService GlobalService
        {
            get { return remoteHelper; }
        }

        /// <summary>
        /// The UI logic properties read the helper's member on every access rather than caching it,
        /// so a replaced logic object on the helper is picked up.
        /// </summary>
        private static IDocumentLogic DocumentLogic
        {
            get { return remoteHelper.DocumentUILogic; }
        }

        private static IFolderLogic FolderLogic
        {
            get { return remoteHelper.FolderUILogic; }
        }

        private static IGroupLogic GroupLogic
        {
            get { return remoteHelper.GroupUILogic; }
        }

        private static IRemotePermissionManager PermissionService
        {
            get { return remoteHelper; }
        }

        private static IRemoteGroupService GroupService
        {
            get { return remoteHelper; }
        }

        private static IRemotePeerService PeerService
        {
            get { return remoteHelper; }
        }

        private static IRemoteDocumentService DocumentService
        {
            get { return remoteHelper; }
        }

        private static IRemoteFolderService FolderService
        {
            get { return remoteHelper; }
        }

        #endregion

        #region Helper's methods

        /// <summary>
        /// Matches InternalExecuteVerb so that ExecuteVerb can call BeginInvoke on it and run the
        /// handler off the caller's thread.
        /// </summary>
        private delegate void ExecuteVerbDelegate(ExecuteMenuitemsEventArgs arg, SEFolderNode container);

        /// <summary>
        /// Returns as soon as the handler is queued. Callers get no result and no exception from
        /// the verb itself; failures are reported by InternalExecuteVerb's message boxes.
        /// </summary>
        public static void ExecuteVerb(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            // "new" is handled here and not in the background, because the submenu is placed at
            // the current cursor position. InternalExecuteVerb still runs for "new", but its case
            // does nothing.
            if (arg.MenuItem.Verb == "new")
            {
                // V3.8
                // Normalement il faudrait mettre SuspendChangeNotification true
                // Mais avec ce parametre, l'evenement arrive en retard apres le deplacement fichier physique.
                string ctxMenuTempDir = Path.Combine(Path.Combine(GlobalService.SEPath, "temp"), "shellEx");
                // The submenu creates its item under the application's temp\shellEx directory, for
                // example SEPath "C:\X" gives "C:\X\temp\shellEx". The import handler then moves
                // or registers the item from there.
                shCtxMenu = new Windows.SHContextMenu(ctxMenuTempDir, true);
                // Tag carries the target folder node to shMenu_ShellItemCreated, which reads it
                // back to know where to add the new item.
                shCtxMenu.Tag = container;

                // The handler detaches itself on the first event, so each menu imports at most one
                // created item.
                shCtxMenu.ShellItemCreated += shMenu_ShellItemCreated;

                int result = shCtxMenu.ShowNewContextMenu(Cursor.Position.X, Cursor.Position.Y);

                // A result of 0 disposes the menu here. For any other result the menu stays
                // referenced by shCtxMenu, and shMenu_ShellItemCreated disposes it when the item
                // arrives.
                if (result == 0)
                    shCtxMenu.Dispose();
            }

            // Queued for every verb, including "new". The call is not awaited and EndInvoke is
            // never called.
            var dl = new ExecuteVerbDelegate(InternalExecuteVerb);
            dl.BeginInvoke(arg, container, null, null);
        }

        /// <summary>
        /// Holds only the most recent "new" menu; each "new" verb overwrites it. The event handler
        /// works with the sender, not with this field.
        /// </summary>
        private static Windows.SHContextMenu shCtxMenu;

        /// <summary>
        /// Imports one item created by the "new" submenu. It asks the remote folder service for a
        /// name free of collisions, renames the temporary item if needed, and registers it as a
        /// document or folder under the Tag node. The temporary copy is deleted in every case.
        /// </summary>
        private static void shMenu_ShellItemCreated(object sender, Windows.ShellItemCreatedArgs e)
        {
            // Locking on the type serializes imports, so two creation events never rename or
            // delete temp items at the same time.
            lock (typeof (MenuItemActionExecutor))
            {
                var mnu = sender as Windows.SHContextMenu;
                if (mnu != null)
                {
                    // The handler is detached and the menu disposed before any import work, so a
                    // failure below never leaves the menu subscribed.
                    mnu.ShellItemCreated -= shMenu_ShellItemCreated;
                    mnu.Dispose();

                    // Le nouvel item est dans le folder temp avec même nom que la valeur traduite de New Folder ou New Document
                    string fileToAdd = e.Path;
                    string dirParent = string.Empty;
                    // A folder path is split into its parent and its leaf name. For example
                    // "...\shellEx\New Folder" gives dirParent "...\shellEx" and fileToAdd "New
                    // Folder". A document keeps its full path in fileToAdd.
                    if (!e.IsDocument)
                    {
                        DirectoryInfo dir = new DirectoryInfo(fileToAdd);
                        dirParent = dir.Parent.FullName;
                        fileToAdd = dir.Name;
                    }
                    try
                    {
                        // If Tag holds no folder node, nothing is registered, but the temp item is
                        // still deleted in the finally block.
                        var parent = mnu.Tag as SEFolderNode;
                        if (parent != null)
                        {
                            // v4 verifier doublon sur les nom de folders, gerer sutoout celui qui vient de la Gui (pour rester toujours synchro) 
                            string newName = FolderService.ResolveCollusion(parent.Id, fileToAdd, !e.IsDocument);
                            // ResolveCollusion returns the name to use under the parent. The item
                            // is renamed only when that name differs ignoring case, so a change of
                            // letter case alone keeps the original name.
                            if (!newName.Equals(fileToAdd, StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (e.IsDocument)
                                {
                                    // renomer file to newName=fileToAdd
                                    FileHelper.SetReadWrite(newName);
                                    // Any file already at the target name is removed first.
                                    // FileInfo.MoveTo throws when the destination exists.
                                    FileHelper.SecureFileDelete(newName);
                                    FileInfo file = new FileInfo(fileToAdd);
                                    file.MoveTo(newName);
                                }
                                else
                                {
                                    // renomer le dir to newName
                                    string newPathname = Path.Combine(dirParent, newName);
                                    // Any directory left at the target path is cleared the same
                                    // way, so DirectoryInfo.MoveTo can take its place.
                                    FileHelper.SecureDirDelete(newPathname, false);
                                    DirectoryInfo fileD = new DirectoryInfo(Path.Combine(dirParent, fileToAdd));
                                    fileD.MoveTo(newPathname);
                                }

                                // A best-effort removal of the old name after the move. Its
                                // exceptions are swallowed so they cannot stop the registration.
                                try
                                {
                                    if (e.IsDocument)
                                        FileHelper.SecureFileDelete(fileToAdd);
                                    else
                                        FileHelper.SecureDirDelete(Path.Combine(dirParent, fileToAdd), false);
                                }
                                catch (Exception notImportant)
                                {
                                }

                                // From here on the registration and the cleanup in finally work
                                // with the new name.
                                fileToAdd = newName;
                            }


                            // ajouter au document ou le dossier dans le remote
                            if (e.IsDocument)
                                FolderService.AddDocument(parent.Id, fileToAdd, "", "");
                            else
                                FolderService.AddFolder(parent.Id, fileToAdd, "-", "");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Shows the error, then the finally block still deletes the temporary
                        // item.
                        MessageBoxHelper.ShowError(ex.Message);
                    }
                    finally
                    {
                        // supprimer le document temporaire
                        try
                        {
                            // The temp item is removed whether or not registration succeeded, and
                            // any exception from this removal is ignored. For documents the file
                            // is first made writable so the delete can succeed.
                            if (e.IsDocument)
                            {
                                FileHelper.SetFilesReadWrite(fileToAdd);
                                FileHelper.SecureFileDelete(fileToAdd);
                            }
                            else
                            {
                                FileHelper.SecureDirDelete(Path.Combine(dirParent, fileToAdd), true);
                            }
                        }
                        catch (Exception notImportant)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It matches the exact, case-sensitive verb string and runs
        /// one handler; an unknown verb does nothing. Both catch blocks show the message with no
        /// owner window, so an ExplorerException and any other exception look the same to the user.
        /// </summary>
        private static void InternalExecuteVerb(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            try
            {
                switch (arg.MenuItem.Verb)
                {
                    // Already handled synchronously in ExecuteVerb; nothing is left to do here.
                    case "new":
                        break;
                    case "archive":
                        Archive(arg);
                        break;
                    case "deleteGroup":
                        DeleteGroup(arg);
                        break;
                    case "leaveGroup":
                        LeaveGroup(arg);
                        break;
                    case "deleteDocument":
                        DeleteDocumentsFolders(arg, container);
                        break;
                    case "SynchronizeDocuments":
                        SynchronizeDocuments(arg, container);
                        break;
                    case "ChkOutFiles":
                        CheckOutFiles(arg, container);
                        break;
                    case "Test":
                        Test();
                        break;
                    case "synchronize":
                        Synchronize(arg);
                        break;
                    case "addDirectory":
                        AddDirectory(arg, container);
                        break;
                    case "modifyDirectory":
                        ModifyDirectory(arg);
                        break;
                    case "openForModification":
                        OpenForModification(arg);
                        break;
                    case "print":
                        Print(arg);
                        break;
                    case "ForceSynchro":
                        ForceSynchro(arg);
                        break;
                    case "openWith":
                        OpenWith(arg);
                        break;
                    case "AddToIndex":
                        AddToIndex(arg);
                        break;
                    case "RemoveFromIndex":
                        RemoveFromIndex(arg);
                        break;
                    case "OpenReadOnly":
                        OpenReadOnly(arg);
                        break;
                    case "DocProperties":
                        ShowDocumentProperties(arg);
                        break;
                    case "modifyDocument":
                        ModifyDocument(arg);
                        break;
                    case "refresh":
                        Refresh(arg, container);
                        break;
                    case "UndoCheckOut":
                        UndoCheckOut(arg, container);
                        break;
                    case "history":
                        History(arg, container);
                        break;
                    // Both verbs close a temporary node: either a history view or a check-out
                    // view.
                    case "RemoveFromView":
                    case "RemoveCheckOutFiles":
                        RemoveTempNode(arg, container);
                        break;
                    case "Validate release":
                        ValidateRelease(arg);
                        break;
                    case "DeleteRelease":
                        DeleteRelease(arg);
                        break;
                    case "MergeReleases":
                        MergeReleases(arg);
                        break;
                    case "ConnectToGroup":
                        ConnectToGroup(arg, container);
                        break;
                    case "MergeConflictReleases":
                        MergeDocument(arg);
                        break;
                    case "Undelete":
                        Undelete(arg);
                        break;
                    case "EmptyBin":
                        EmptyBin(arg, container);
                        break;
                    case "Destroy":
                        Destroy(arg);
                        break;
                }
            }
            catch (ExplorerException ee)
            {
                MessageBoxHelper.ShowError((Control) null, ee.Message);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError((Control) null, ex.Message);
            }
        }

        /// <summary>
        /// Acts only when exactly one item is selected and that item is a document. The dialog is
        /// shown modally from the background thread.
        /// </summary>
        private static void ShowDocumentProperties(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1)
            {
                var doc = arg.Children[0] as SEDocument;
                if (doc != null)
                {
                    var dp = new DocumentProperties();
                    dp.UpdateData(doc.RemoteDocument);
                    dp.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Archive, LeaveGroup and DeleteGroup each act only on a single selected group. They pass
        /// arg.HWnd so the group logic can own any dialog it shows.
        /// </summary>
        private static void Archive(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1)
            {
                var g = arg.Children[0] as SEGroup;
                if (g != null)
                    GroupLogic.Archive(g.Id, arg.HWnd);
            }
        }

        private static void LeaveGroup(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1)
            {
                var g = arg.Children[0] as SEGroup;
                if (g != null)
                    GroupLogic.LeaveGroup(g.Id, arg.HWnd);
            }
        }

        private static void DeleteGroup(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1)
            {
                var g = arg.Children[0] as SEGroup;
                if (g != null)
                    GroupLogic.Delete(g.Id, arg.HWnd);
            }
        }

        /// <summary>
        /// Permanently destroys items that are already deleted, after a confirmation. strMsg only
        /// decides whether to ask; the dialog itself always uses the fixed "se_confirm_suppr_msg"
        /// key.
        /// </summary>
        public static void Destroy(ExecuteMenuitemsEventArgs arg)
        {
            try
            {
                // Show confirme
                string strMsg = null;
                // With several items, confirmation is always requested, and the message counts
                // them (3 items gives a count of 3). With one item, confirmation is requested only
                // if that item loads as a deleted document or folder.
                if (arg.Children.Length > 1)
                {
                    strMsg = Com.EltaNex.Common.Localization.LocalizedString.Get("Message.Confirm.DestroyMultiple",
                                                                                          arg.Children.Length);
                }
                else if (arg.Children.Length == 1)
                {
                    string strItem = null;
                    SEItemInterface item = arg.Children[0] as SEItemInterface;
                    if (item != null)
                    {
                        // The item is first looked up as a document; only when that returns null
                        // is it tried as a folder.
                        IRemoteDocument rDoc = DocumentService.LoadDocumentById(item.Id);
                        if (rDoc == null)
                        {
                            IRemoteFolder rFolder = FolderService.GetFolderById(item.Id);
                            if (rFolder != null && rFolder.IsDeleted)
                                strItem = rFolder.Name;
                        }
                        else
                        {
                            if (rDoc.IsDeleted) strItem = rDoc.Name;
                        }

                        if (strItem != null)
                            strMsg = Com.EltaNex.Common.Localization.LocalizedString.Get("Message.Confirm.Destroy",
                                                                                                  strItem);
                    }
                }
                if (strMsg != null)
                {
                    DialogResult result = MessageBoxHelper.AskConfirm(arg.HWnd, "se_confirm_suppr_msg");
                    if ((result == DialogResult.Yes) || (result == DialogResult.OK))
                    {
                        // dId is taken only from the first SEItemInterface child, and only if that
                        // child is a deleted folder or document. isFirst is cleared after the
                        // first such child regardless. So if the first child is not deleted, dId
                        // stays empty and DestroyList is skipped, even when later children are
                        // deleted.
                        Guid dId = Guid.Empty;
                        List<Guid> objs = new List<Guid>();
                        Dictionary<Guid, string> objList = new Dictionary<Guid, string>();
                        bool isFirst = true;
                        foreach (NSEItem item in arg.Children)
                        {
                            if (item as SEItemInterface != null)
                            {
                                if (item as SEFolder != null && ((SEFolder) item).RemoteFolder.IsDeleted)
                                {
                                    // Folders are tagged "Folder" and documents "Docume".
                                    // Dictionary.Add throws on a repeated id, and the outer catch
                                    // turns that into an ExplorerException.
                                    objList.Add(((SEFolder) item).Id, "Folder");
                                    if (isFirst) dId = ((SEFolder) item).RemoteGroup.Id;
                                }
                                else if (item as SEDocument != null && ((SEDocument) item).RemoteDocument.IsDeleted)
                                {
                                    objList.Add(((SEDocument) item).Id, "Docume");
                                    if (isFirst) dId = ((SEDocument) item).RemoteDocument.GroupId;
                                }
                                // Every SEItemInterface child is added to objs, deleted or not,
                                // and all of them are archived below.
                                objs.Add(((SEItemInterface) item).Id);
                                if (isFirst) isFirst = false;
                            }
                        }
                        // Archive runs before DestroyList, and it runs even when dId is empty.
                        remoteHelper.FolderUILogic.Archive(objs, arg.HWnd);
                        if (dId != Guid.Empty)
                            remoteHelper.RightUILogic.DestroyList(dId, objList,
                                                                  Com.EltaNex.Common.FolderService.UISource.
                                                                      ExplorerShell);
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
            catch (Exception ex)
            {
                // RemotingException is swallowed silently above. Any other exception is wrapped so
                // that InternalExecuteVerb shows its message.
                throw new ExplorerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Empties a recycle bin without asking for confirmation. The bin is the single selected
        /// child, or the container when the selection is empty or holds several items.
        /// </summary>
        private static void EmptyBin(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            try
            {
                SERecycleBin node = null;
                if (arg.Children.Length == 1)
                    node = arg.Children[0] as SERecycleBin;
                else if (container != null)
                    node = container as SERecycleBin;
                if (node != null)
                {
                    // Ajouter le lock pour next synchro 
                    IList<IRemoteFSObject> objs = DocumentService.FindRecycleData(node.Id, -1);
                    // Every object that FindRecycleData returns for the bin is archived first;
                    // then the bin is emptied on the remote side.
                    var list = new List<Guid>();
                    foreach (IRemoteFSObject rf in objs)
                        list.Add(rf.Id);
                    remoteHelper.FolderUILogic.Archive(list, arg.HWnd);
                    remoteHelper.RightUILogic.EmptyBin(node.Id, Com.EltaNex.Common.FolderService.UISource.ExplorerShell);
                }
            }
            catch (Exception ex)
            {
                throw new ExplorerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// After confirmation, only items of type RecycleDocument or RecycleFolder are restored.
        /// UnDeleteList is still called when none qualify, with an empty list.
        /// </summary>
        private static void Undelete(ExecuteMenuitemsEventArgs arg)
        {
            try
            {
                DialogResult result = MessageBoxHelper.AskConfirm(arg.HWnd, "se_confirm_msg");
                if ((result == DialogResult.Yes) || (result == DialogResult.OK))
                {
                    var list = new List<Guid>();
                    foreach (NSEItem item in arg.Children)
                    {
                        SEItemInterface seItem = item as SEItemInterface;
                        if (seItem != null && ((seItem.Type == ItemType.RecycleDocument)||(seItem.Type == ItemType.RecycleFolder)))
                        {
                            list.Add(seItem.Id);
                        }
                    }
                    remoteHelper.RightUILogic.UnDeleteList(list);
                }
            }
            catch (Exception ex)
            {
                throw new ExplorerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Public, so it can also be called outside the verb dispatch. It returns true only when
        /// the user confirmed and DeleteList returned. It returns false on a refusal or a
        /// RemotingException, and it throws ExplorerException on any other failure.
        /// </summary>
        public static bool DeleteDocumentsFolders(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            bool ret = false;
            try
            {
                DialogResult result = MessageBoxHelper.AskConfirm(arg.HWnd, "se_confirm_suppr_msg");

                if ((result == DialogResult.Yes) || (result == DialogResult.OK))
                {
                    var objs = new List<Guid>();

                    // Despite its name, hasFolder is true exactly when one item is selected. So
                    // the Delete permission check runs only for a single selection; with several
                    // items, the ids go to DeleteList without a check here.
                    bool hasFolder = arg.Children.Length == 1;
                    foreach (NSEItem item in arg.Children)
                    {
                        SEItemInterface seItem = item as SEItemInterface;
                        if (seItem != null)
                        {
                            // Only Document and Folder types are collected. With a single
                            // selection, an item of another type is still permission-checked but
                            // never added.
                            if (seItem.Type == ItemType.Document)
                                objs.Add(seItem.Id);
                            else if (seItem.Type == ItemType.Folder)
                                objs.Add(seItem.Id);

                            if (hasFolder)
                            {
                                Permission p = PermissionService.GetPermission(seItem.Id);
                                if (!p.hasPerm(RightEnum.Delete))
                                {
                                    string message =
                                        Com.EltaNex.Common.Localization.LocalizedString.Get("DeleteFolderStart",
                                                                                                    item.GetDisplayName());
                                    // This exception is caught below and wrapped again into an
                                    // ExplorerException that keeps the same message.
                                    throw new ExplorerException(message);
                                }
                            }
                        }
                    }
                    remoteHelper.RightUILogic.DeleteList(arg.HWnd, objs);
                    ret = true;
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
            catch (Exception ex)
            {
                throw new ExplorerException(ex.Message, ex);
            }
            return ret;
        }

        /// <summary>
        /// Checks in documents. Selected documents are taken directly, and each selected check-out
        /// folder is expanded into the documents it reports. With no selection, the container's
        /// checked-out documents are used if the container is a check-out folder.
        /// </summary>
        private static void SynchronizeDocuments(ExecuteMenuitemsEventArgs arg, SEItemInterface container)
        {
            var objs = new List<Guid>();
            IList<SECheckOutDocFolder> fsf = new List<SECheckOutDocFolder>();

            if (arg.Children.Length > 0)
            {
                foreach (NSEItem item in arg.Children)
                {
                    SEDocument seDoc = item as SEDocument;
                    if (seDoc != null)
                    {
                        objs.Add(seDoc.Id);
                    }
                    else if (item is SECheckOutDocFolder)
                    {
                        // v4 le dossier CheckOutFolder ne contient pas de documents physique
                        // mais doccuments checkout dans Repertoire utilisateur/Person
                        SECheckOutDocFolder sCOFolder = (SECheckOutDocFolder) item;
                        fsf.Add(sCOFolder);
                        IList<IRemoteDocument> coFiles = sCOFolder.GetCheckOuFiles();
                        foreach (IRemoteDocument remDoc in coFiles)
                        {
                            IRemoteDocument d = remDoc;
                            objs.Add(d.Id);
                        }
                    }
                }
            }
            else if (container.Type == ItemType.CheckOutFolder)
            {
                // Reached only when nothing is selected. The documents come from the remote
                // service by the container id, not from the node.
                var docs = DocumentService.FindCheckedOutDoc(container.Id);
                // v4 le dossier CheckOutFolder ne contient pas de documents physique
                // mais doccuments checkout dans Repertoire utilisateur/Person
                fsf.Add(container as SECheckOutDocFolder);
                foreach (IRemoteDocument remDoc in docs)
                {
                    IRemoteDocument d = remDoc;
                    objs.Add(d.Id);
                }
            }
            // CheckIn is skipped when nothing was collected, but the check-out folders are still
            // browsed to again below.
            if (objs.Count > 0)
                DocumentLogic.CheckIn(objs, true, arg.HWnd);
            // Each check-out folder is browsed to again from its parent after the check-in, so its
            // listing is shown anew.
            foreach (SECheckOutDocFolder cOFolder in fsf)
            {
                if (cOFolder != null)
                    cOFolder.ParentFolder.BrowseToChild(cOFolder);
            }
        }

        /// <summary>
        /// Opens the virtual check-out folder of a folder, group or DrareNor node, creating it
        /// once and attaching it under the node.
        /// </summary>
        private static void CheckOutFiles(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            // A single selected node is used, or the container when nothing is selected. With two
            // or more selected items nothing happens.
            SEFolderNode node = null;
            if (arg.Children.Length == 1)
                node = arg.Children[0] as SEFolderNode;
            else if (arg.Children.Length == 0)
                if (container != null) node = container;
            // Only folders, groups and DrareNor nodes get a check-out view.
            if (node != null && (node.Type == ItemType.Folder || node.Type == ItemType.Group ||
                                 node.Type == ItemType.DrareNor))
            {
                // The first lookup passes false. Only when it finds nothing is the call repeated
                // with true and the result attached, so a node never gets its check-out folder
                // added twice.
                var folder = remoteHelper.GetExplorerObject(node.Id, ItemType.CheckOutFolder, false) as SECheckOutDocFolder;
                if (folder == null)
                {
                    folder = remoteHelper.GetExplorerObject(node.Id, ItemType.CheckOutFolder, true) as SECheckOutDocFolder;
                    // v4 le dossier CheckOutFolder ne contient pas de documents physique
                    // mais doccuments checkout dans Repertoire utilisateur/Person
                    node.RefreshView();
                    // The parent view is refreshed before the child is added and browsed to.
                    node.AddChild(folder);
                }
                node.BrowseToChild(folder);
            }
        }

        // Peer Synchronize ask for Sync
        private static void Synchronize(ExecuteMenuitemsEventArgs arg)
        {
            // A single selected group asks for that group's synchronization; a single item that is
            // not a group does nothing. An empty or multiple selection asks the peer service for a
            // full synchronization.
            if (arg.Children.Length == 1)
            {
                var group = arg.Children[0] as SEGroup;
                if (group != null)
                    GroupService.AskForSynchronizationGroup(group.Id);
            }
            else
            {
                PeerService.AskForSynchronization();
            }
        }

        /// <summary>
        /// Only raises NotifyUpdated on the selected or container group; no remote call is made
        /// from here.
        /// </summary>
        private static void ConnectToGroup(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            SEGroup group;
            if (arg.Children.Length == 1)
            {
                group = arg.Children[0] as SEGroup;
            }
            else
            {
                group = container as SEGroup;
            }
            if (group != null)
                group.NotifyUpdated();
        }

        /// <summary>
        /// Merges conflicting releases of one selected document. The true flag and HWnd are passed
        /// through to the document logic unchanged.
        /// </summary>
        private static void MergeDocument(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1)
            {
                var doc = arg.Children[0] as SEDocument;
                if (doc != null)
                {
                    DocumentLogic.MergeDocument(doc.RemoteDocument, true, arg.HWnd);
                }
            }
        }

        /// <summary>
        /// Only releases whose RemoteRelease is set are merged. MergeReleases is called even when
        /// the list is empty.
        /// </summary>
        private static void MergeReleases(ExecuteMenuitemsEventArgs arg)
        {
            var br = new List<IRemoteRelease>();
            foreach (NSEItem item in arg.Children)
            {
                var rel = item as SERelease;
                if (rel != null)
                    if (rel.RemoteRelease != null)
                        br.Add(rel.RemoteRelease);
            }
            DocumentLogic.MergeReleases(br, true, arg.HWnd);
        }

        /// <summary>
        /// Runs only when something is selected and either all children are documents, as checked
        /// by CheckItemType, or the container is a check-out view. Non-document children are
        /// skipped. The single-id overload is used for one document and the list overload for
        /// several.
        /// </summary>
        private static void UndoCheckOut(ExecuteMenuitemsEventArgs arg, NSEFolder container)
        {
            if (arg.Children.Length > 0 && ((ItemTypeHelper.CheckItemType(arg.Children, ItemType.Document)) || (container is SECheckOutDocFolder)))
            {
                var objs = new List<Guid>();
                foreach (NSEItem item in arg.Children)
                {
                    SEDocument seDoc = item as SEDocument;
                    if (seDoc != null)
                        objs.Add(seDoc.Id);
                }
                if (objs.Count == 1)
                    DocumentLogic.UndoCheckOut(objs[0], arg.HWnd);
                else if (objs.Count > 1)
                    DocumentLogic.UndoCheckOut(objs, arg.HWnd);
                if (container != null) container.RefreshView();
            }
        }

        /// <summary>
        /// Looks up one fixed document id without creating it. If found, it prefixes the name with
        /// an underscore, so "a.txt" becomes "_a.txt" and each run adds one more, and then notifies
        /// listeners.
        /// </summary>
        private static void Test()
        {
            var doc = remoteHelper.GetExplorerObject(new Guid("7759a1a3-0fd2-48f0-a934-790c4c661c6a"),
                                                     ItemType.Document, false) as SEDocument;
            if (doc != null)
            {
                doc.RemoteDocument.Name = "_" + doc.RemoteDocument.Name;
                doc.NotifyUpdated();
            }
        }

        /// <summary>
        /// The helper cache is cleared on every call, even when no node is notified afterwards.
        /// Only folders, groups and browser roots are notified, and with two or more selected items
        /// nothing beyond the cache clear happens.
        /// </summary>
        private static void Refresh(ExecuteMenuitemsEventArgs arg, NSEItem container)
        {
            NSEItem folder = null;
            remoteHelper.ClearCache();
            if (arg.Children.Length == 0)
            {
                folder = container;
            }
            else if (arg.Children.Length == 1)
            {
                folder = arg.Children[0];
            }
            if (folder != null)
            {
                if (folder is SEFolder) folder.NotifyUpdated();
                else if (folder is SEGroup) folder.NotifyUpdated();
                else if (folder is SEBrowserRoot) folder.NotifyUpdated();
            }
        }

        /// <summary>
        /// The parent id comes from the container when nothing is selected, or from a single
        /// selected folder node. Any other case leaves it empty and throws; InternalExecuteVerb
        /// then shows "No remote group found".
        /// </summary>
        private static void AddDirectory(ExecuteMenuitemsEventArgs arg, SEItemInterface container)
        {
            var parentGroupUid = Guid.Empty;

            if (arg.Children.Length == 0)
            {
                parentGroupUid = container.Id;
            }
            else if (arg.Children.Length == 1)
            {
                SEFolderNode foldernode = arg.Children[0] as SEFolderNode;
                if (foldernode != null)
                {
                    parentGroupUid = foldernode.Id;
                }
            }

            if (parentGroupUid == Guid.Empty)
                throw new Exception(String.Format("No remote group found"));

            var ff = new FolderForm(FolderFormOperationType.AddFolder, parentGroupUid);
            // The folder form is shown modally, owned by the shell window whose handle came with
            // the request.
            ff.ShowDialog(InternalWin32Window.FromHandle(arg.HWnd));
        }

        /// <summary>
        /// Closes a history or check-out view, taken from a single selected child or from the
        /// container when nothing is selected.
        /// </summary>
        private static void RemoveTempNode(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            SEFolderNode tempNode = null;
            if (arg.Children.Length == 1)
            {
                if (arg.Children[0] is SEHistory)
                {
                    tempNode = (SEHistory)arg.Children[0];
                }
                else if (arg.Children[0] is SECheckOutDocFolder)
                {
                    tempNode = (SECheckOutDocFolder)arg.Children[0];
                }
            }
            else if (arg.Children.Length == 0 && (container is SEHistory || container is SECheckOutDocFolder))
            {
                tempNode = container;
            }
            if (tempNode != null)
            {
                // For a history view, each release's cached explorer and remote objects are
                // removed first, so reopening the history rebuilds them.
                if (tempNode.Type == ItemType.History)
                {
                    // v4 Mise a jr l'hash dans l'explorer (a verifier pour les suppression d'un release partiellement purgé
                    var rels = DocumentService.GetReleases(tempNode.Id);
                    foreach (IRemoteRelease rel in rels)
                    {
                        remoteHelper.RemoveExplorerObject(rel.Id, ItemType.Release);
                        remoteHelper.RemoveRemoteFSObject(rel.Id, ItemType.Release);
                    }
                }
                // The node is deleted, removed from the helper cache, and then the container is
                // refreshed.
                tempNode.Delete();
                remoteHelper.RemoveExplorerObject(tempNode.Id, tempNode.Type);
                container.RefreshView();
            }
        }

        /// <summary>
        /// Opens a history view for each selected document. The parent is the container when it is
        /// a folder or group, otherwise the container's own parent, for example when the current
        /// view is a check-out or history node.
        /// </summary>
        private static void History(ExecuteMenuitemsEventArgs arg, SEFolderNode container)
        {
            foreach (NSEItem item in arg.Children)
            {
                SEDocument doc = item as SEDocument;
                if (doc != null)
                {
                    var parent = container as SEFolderNode;
                    if (container.Type != ItemType.Folder && container.Type != ItemType.Group)
                        parent = container.ParentFolder as SEFolderNode;
                    // h contient un hash des ficheirs locaux
                    SEHistory h = remoteHelper.GetExplorerObject(doc.Id, ItemType.History, false) as SEHistory;
                    if (h == null)
                    {
                        h = remoteHelper.GetExplorerObject(doc.Id, ItemType.History, true) as SEHistory;
                        if (parent != null) parent.AddChild(h);
                    }
                    if (parent != null)
                    {
                        parent.RefreshView();
                        parent.BrowseToChild(h);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the update form for a single selected folder node. It is set topmost and activated
        /// before the modal show so it does not open behind the shell window, and it is disposed
        /// once closed.
        /// </summary>
        private static void ModifyDirectory(ExecuteMenuitemsEventArgs arg)
        {
            try
            {
                if (arg.Children.Length == 1 && arg.Children[0] is SEFolderNode)
                {
                    var seFolderNode = (SEFolderNode) arg.Children[0];
                    var ff = new FolderForm(FolderFormOperationType.UpdateFolder, seFolderNode.Id);
                    ff.TopMost = true;
                    ff.Activate();
                    ff.ShowDialog();
                    ff.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw new ExplorerException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Public, and called directly rather than through a verb. Non-documents are ignored
        /// silently. A document without Write permission raises an ExplorerException carrying the
        /// localized access-rights title.
        /// </summary>
        public static void RenameDocument(ChangeNameEventArgs e, SEItemInterface file)
        {
            if (file.Type == ItemType.Document)
            {
                Permission p = PermissionService.GetPermission(file.Id);
                if (p.hasPerm(RightEnum.Write))
                {
                    DocumentLogic.Rename(file.Id, e.NewName);
                    return;
                }

                throw new ExplorerException(Com.EltaNex.Common.Localization.LocalizedString.Get("Title.Access_Rights"));
            }
        }

        /// <summary>
        /// Renames only when the folder has Write permission and is empty on the remote side. For a
        /// non-empty folder it returns without change and without an error, keeping the existing
        /// description. A null folder is ignored.
        /// </summary>
        public static void RemaneFolder(ChangeNameEventArgs e, SEFolder seFolder)
        {
            if (seFolder != null)
            {
                Permission p = PermissionService.GetPermission(seFolder.Id);
                if (p.hasPerm(RightEnum.Write))
                {
                    if (FolderService.FolderIsEmpty(seFolder.Id))
                        FolderLogic.UpdateFolder(seFolder.Id, e.NewName, seFolder.RemoteFolder.Description);
                    return;
                }

                throw new ExplorerException(Com.EltaNex.Common.Localization.LocalizedString.Get(
                    RightsEventCauses.DocumentRight.ToString()));
            }
        }

        /// <summary>
        /// Each selected document is opened separately; other selected items are skipped.
        /// </summary>
        private static void OpenForModification(ExecuteMenuitemsEventArgs arg)
        {
            foreach (NSEItem item in arg.Children)
            {
                var doc = item as SEDocument;
                if (doc != null)
                {
                    DocumentLogic.OpenForModification(doc.Id, true, arg.HWnd, null);
                }
            }
        }

        /// <summary>
        /// Each selected document gets its own open-with request, passing the shell window handle.
        /// </summary>
        private static void OpenWith(ExecuteMenuitemsEventArgs arg)
        {
            foreach (NSEItem item in arg.Children)
            {
                var doc = item as SEDocument;
                if (doc != null)
                {
                    DocumentLogic.OpenWith(arg.HWnd, doc.Id);
                }
            }
        }

        /// <summary>
        /// Collects the selected documents and requests their forced synchronization in one call.
        /// The call is made even if no child is a document, with an empty list.
        /// </summary>
        private static void ForceSynchro(ExecuteMenuitemsEventArgs arg)
        {
            if (arg != null && arg.Children != null && arg.Children.Length > 0)
            {
                var objs = new List<Guid>(arg.Children.Length);
                foreach (NSEItem item in arg.Children)
                {
                    SEDocument doc = item as SEDocument;
                    if (doc != null)
                    {
                        objs.Add(doc.Id);
                    }
                }
            
                DocumentLogic.ForczalreTixhronization(objs, arg.HWnd);
            }
        }

        /// <summary>
        /// Prints each selected document with a separate request.
        /// </summary>
        private static void Print(ExecuteMenuitemsEventArgs arg)
        {
            foreach (NSEItem item in arg.Children)
            {
                var doc = item as SEDocument;
                if (doc != null)
                {
                    DocumentLogic.Print(doc.Id, arg.HWnd);
                }
            }
        }

        /// <summary>
        /// isDocument reflects only the last SEItemNode in the selection. For example, selecting a
        /// document and then a folder gives false for the whole batch.
        /// </summary>
        private static void RemoveFromIndex(ExecuteMenuitemsEventArgs arg)
        {
            var ids = new List<Guid>();
            bool isDocument = false;
            foreach (NSEItem item in arg.Children)
            {
                SEItemNode doc = item as SEItemNode;
                if (doc != null)
                {
                    ids.Add(doc.Id);
                    isDocument = item is SEDocument;
                }
            }
            if (ids.Count > 0)
                DocumentLogic.DeleteFromIndex(arg.HWnd, ids.ToArray(), isDocument);
        }

        /// <summary>
        /// Same collection as RemoveFromIndex: every SEItemNode id is sent, and the document flag
        /// comes from the last one.
        /// </summary>
        private static void AddToIndex(ExecuteMenuitemsEventArgs arg)
        {
            var ids = new List<Guid>();
            bool isDocument = false;
            foreach (NSEItem item in arg.Children)
            {
                SEItemNode doc = item as SEItemNode;
                if (doc != null)
                {
                    ids.Add(doc.Id);
                    isDocument = item is SEDocument;
                }
            }
            if (ids.Count > 0)
                DocumentLogic.AddToIndex(arg.HWnd, ids.ToArray(), isDocument);
        }

        /// <summary>
        /// Opens each selected document read-only, one request per document.
        /// </summary>
        private static void OpenReadOnly(ExecuteMenuitemsEventArgs arg)
        {
            foreach (NSEItem item in arg.Children)
            {
                var doc = item as SEDocument;
                if (doc != null)
                    DocumentLogic.OpenDocumentReadOnly(arg.HWnd, doc.Id, true);
            }
        }

        /// <summary>
        /// Validates only a single selected release, through the remote document service directly.
        /// </summary>
        private static void ValidateRelease(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1 && arg.Children[0] is SERelease)
            {
                var release = (SERelease)arg.Children[0];
                DocumentService.ValidateRelease(release.Id);
            }
        }

        /// <summary>
        /// Every selected release id is sent with the document id of the first release found, in
        /// one DeleteReleases call. The call runs on a further thread-pool thread, so its
        /// exceptions do not reach InternalExecuteVerb's catch blocks.
        /// </summary>
        private static void DeleteRelease(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children != null && arg.Children.Length > 0)
            {
                MethodInvoker mi = null;
                var rguids = new List<Guid>();
                var did = Guid.Empty;
                foreach (NSEItem item in arg.Children)
                {
                    var rel = item as SERelease;
                    if (rel != null)
                    {
                        if (did == Guid.Empty) did = rel.RemoteRelease.DocumentId;
                        rguids.Add(rel.Id);
                    }
                }
                // Nothing is deleted when no release was selected or the first release has an
                // empty document id.
                if (rguids.Count > 0 && did != Guid.Empty)
                {
                    if (mi == null) mi =
                        delegate
                            {
                                DocumentLogic.DeleteReleases(did, rguids, arg.HWnd);
                            };
                    mi.BeginInvoke(null, null);
                }
            }
        }

        /// <summary>
        /// Only starts the in-place label edit for a single selected document; the actual rename is
        /// left to the label-edit flow.
        /// </summary>
        private static void ModifyDocument(ExecuteMenuitemsEventArgs arg)
        {
            if (arg.Children.Length == 1 && arg.Children[0] is SEDocument)
            {
                arg.Children[0].BeginLabelEdit();
            }
        }

        #endregion
    }
}
