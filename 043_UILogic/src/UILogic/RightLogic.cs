/*
 * Handles requests to delete, restore, move and empty the bin for folders and documents, and shows
 * the permission, error and progress dialogs these operations raise. The public entry points turn
 * element ids into a map from each id to a type tag and parent id. They then run a private worker
 * on a thread-pool thread through MethodInvoker.BeginInvoke, so the caller returns at once. Each
 * worker opens a progress form through CreateProgressBar, reads back its integer key and passes
 * that key to the folder service, whose later events use it to address the same form. Two shared
 * collections tie these steps together: containerFolder holds open forms by key, and
 * closedProgressBarKeys remembers forms the user closed so that the next event for that key asks
 * the service to stop.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using SEInterfaces;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Applications.SEProgressBar;
using SEInterfaces.MsgBox;
using static global::Windows.WindowsHelper;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI;
using UILogic.Forms;


namespace UILogic
{
    #region Declaration
 
    /// <summary>
    /// One shared instance, reached through Get. Deriving from MarshalByRefObject lets remoting
    /// callers use it by reference, and InitializeLifetimeService at the end keeps that reference
    /// from expiring.
    /// </summary>
    public class RightLogic : MarshalByRefObject, SEInterfaces.UILogic.IRightLogic
    {
        /// <summary>
        /// Keys of progress forms the user closed while their operation was still running. The next
        /// AddFileToProgressBar or Progress* request for such a key sets Stop and removes the key.
        /// GetProgressBarKey also skips these keys, so a new form cannot take a key that a running
        /// job still sends.
        /// </summary>
        private readonly List<int> closedProgressBarKeys = new List<int>();
        /// <summary>
        /// Open progress forms by key. Keys are negative and come from GetProgressBarKey. An entry
        /// leaves when its form is closed (removeProgressBar), when EndProgressBar runs, or when a
        /// progress update reports zero files.
        /// </summary>
        private readonly Dictionary<int, SEProgamFormContainer> containerFolder = new Dictionary<int, SEProgamFormContainer>();

        /// <summary>
        /// Singleton classe
        /// </summary>
        private static readonly RightLogic instance = new RightLogic();

        private readonly IDocumentService m_ds;
        private readonly IFolderService m_fs;
        private readonly IGroupService m_gs;
        private readonly IPeerService m_ps;

        /// <summary>
        /// Control whose UI thread CreateProgressBar marshals form creation onto; it is set by
        /// Get(Control). While it is null, forms are built on whatever thread raises the request.
        /// </summary>
        private Control m_controlContainer;
        /// <summary>
        /// Owner window for rights messages and for new progress forms. Only the private DeleteList
        /// assigns it, so other operations reuse the window from the last delete, or IntPtr.Zero
        /// before any delete.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the four service singletons and subscribes to their events. Only the folder
        /// service feeds the exception and progress-bar handlers, while rights events from the
        /// folder, group and document services all go to noRightsEvent_Result. Nothing here
        /// unsubscribes, so the handlers stay attached for as long as the shared instance lives.
        /// </summary>
        private RightLogic()
        {
            m_fs = FolderServiceSingleton.Get();
            m_ds = DocumentServiceSingleton.Get();
            m_gs = GroupServiceSingleton.Get();
            m_ps = PeerServiceSingleton.Get();

            // Assigner à l'évènement de service les évenements locaux
            m_fs.ExceptionEvent += ExceptionTreatement;
            // Each progress event carries the key of the form it targets; the workers below hand
            // that key to the service.
            m_fs.ProgressBarEnd += EndProgressBar;
            m_fs.ProgressBarNeeded += CreateProgressBar;
            m_fs.ProgressBarAddFile += AddFileToProgressBar;

            m_fs.LackOfRights += noRightsEvent_Result;
            m_gs.LackOfRights += noRightsEvent_Result;
            m_ds.LackOfRights += noRightsEvent_Result;
        }

        #endregion

        public Control ControlContainer
        {
            get { return m_controlContainer; }
            set { m_controlContainer = value; }
        }

        #region Calls from Terminator side

        /// <summary>
        /// Runs the destruction on a thread-pool thread and returns at once. Nothing waits on the
        /// result, so any exception is shown in an error box with no owner window.
        /// </summary>
        public void DestroyList(Guid gid, Dictionary<Guid, string> lst, UISource uiSource)
        {
            MethodInvoker caller = delegate
            {
                try
                {
                    this.InternalDestroyList(gid, lst, uiSource);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex);
                }
            };
            caller.BeginInvoke(null, null);
        }


        #endregion
        #region Calls from menu

        /// <summary>
        /// Entry point for deletion. GetList resolves the ids, and nothing runs if none resolve or
        /// no group was found; the work itself happens asynchronously in the private DeleteList.
        /// </summary>
        public void DeleteList(IntPtr hwnd, IList<Guid> listOfElements)
        {
            IGroup grp;
            Dictionary<Guid, Pair<string, Guid>> lstFid = GetList(listOfElements, out grp);
            if (lstFid.Count > 0 && grp != null) InternalDeleteList(hwnd, lstFid, grp);
        }

        /// <summary>
        /// Builds the list from the deleted objects held by the group's root folder, tagging
        /// folders "Folder" and documents "Docume", the same tags GetList uses. Objects of any
        /// other kind are left out, and an unknown group id does nothing.
        /// </summary>
        public void EmptyBin(Guid gid, UISource uiSource)
        {
            IGroup grp = m_gs.LoadGroupById(gid);
            if (grp != null)
            {
                Dictionary<Guid, string> lst = new Dictionary<Guid, string>();
                foreach (IFSObject obj in grp.RootFolder.DeletedObject)
                {
                    if (obj is IFolder) lst.Add((obj as IFolder).Id, "Folder");
                    else if (obj is IDocument) lst.Add((obj as IDocument).Id, "Docume");
                }
                // Destruction runs first and the manager's OnEmptyBin notification second, both on
                // a thread-pool thread. If destruction throws, OnEmptyBin is skipped and the error
                // is shown instead.
                MethodInvoker caller = delegate
                {
                    try
                    {
                        this.InternalDestroyList(grp.Id, lst, uiSource);
                        Com.EltaNex.Common.GroupService.Group.m_manager.OnEmptyBin(grp);
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex);
                    }
                };
                caller.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Resolves the ids the same way as DeleteList, then restores them asynchronously through
        /// the private UnDeleteList.
        /// </summary>
        public void UnDeleteList(IList<Guid> listOfElements)
        {
            IGroup grp;
            Dictionary<Guid, Pair<string, Guid>> lstFid = GetList(listOfElements, out grp);
            if (lstFid.Count > 0 && grp != null) InternalUndeleteList(lstFid, grp);
        }

        public void MoveList(IList<Guid> listOfElements, Guid folderId)
        {
            // Recupérer le groupe auquel appartiennent les éléments
            IGroup grp;
            Dictionary<Guid, Pair<string, Guid>> lstFid = GetList(listOfElements, out grp);

            // The destination is looked up only as a folder; if it is not found, the move is
            // dropped without a message.
            IFolder dest = m_fs.LoadFolderById(folderId);

            if (dest != null)
            {
                if (lstFid.Count > 0 && grp != null)
                {
                    InternalMoveList(lstFid, dest, grp);
                }
            }
        }

        /// <summary>
        /// Builds the line shown for one object in a rights list. Documents and folders go through
        /// the localized "Title.FilePane" or "Title.DirPane" pattern with their full path, other
        /// objects show the bare path, and null gives an empty string.
        /// </summary>
        private static string Format(IFSObject obj)
        {
            string str = String.Empty;
            if (obj != null)
            {
                if (obj as IDocument != null) str = LocalizedString.Get("Title.FilePane", ((IDocument) obj).SEFullPath);
                else if (obj as IFolder != null) str = LocalizedString.Get("Title.DirPane", ((IFolder) obj).SEFullPath);
                else str = obj.SEFullPath;
            }
            return str;
        }

        /// <summary>
        /// Traitement des evenements de manque de droit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void noRightsEvent_Result(object sender, RightsEventArgs e)
        {
            // Exclure les traitements hors de cette couche (NULL un fois skinable)
            if (e.UISource != UISource.Undefined) return;
            // Chooses the dialog from the cause. Some causes get a fixed message, others list
            // every affected object, and SimpleList asks the user, whose refusal sets e.Stop for
            // the service that raised the event. Causes not tested here show nothing. sargs holds
            // the single format argument for DeleteFolderStart, and every dialog is owned by
            // handle.
            object[] sargs = new object[1];
            if(e.Cause == RightsEventCauses.CopyList ||              // Copie d'elements sans droit de lecture sur la source
               e.Cause == RightsEventCauses.CreateFolder ||          // Creation d'un repertoire sans droit d'ajout dans le parent
               e.Cause == RightsEventCauses.MoveTo ||                // Deplacement d'elements sans droit de lecture sur la source
               e.Cause == RightsEventCauses.Restore ||               // Restauration d'elements sans droit d'ajout sur la racine
               e.Cause == RightsEventCauses.AttachDocumentReadOnly ||// Envoi de mail en lecture seule sans droit de lecture sur le document
               e.Cause == RightsEventCauses.AttachDocumentCheckOut ||// Envoi de mail en lecture seule sans droit de lecture sur le document
               e.Cause == RightsEventCauses.CreateSubFolders )       // Creation de sous répertoires sans droit de lecture sur le parent
            {
                // The text is the localized string keyed by the cause's enum name; for example,
                // RightsEventCauses.MoveTo looks up "MoveTo".
                MessageBoxHelper.Get().ShowInfo(handle, LocalizedString.Get(e.Cause.ToString()));
            }
            else if (e.Cause == RightsEventCauses.DeleteList ||       // Suppression d'elements sans droit d'effacement
                     e.Cause == RightsEventCauses.ChangeAttribute)    // Modification des attributs d'un document
            {
                // Only the first object is reported, so the event must carry at least one. A
                // document that is checked out, or whose checkout was forced, gets the checkout
                // message instead of DeleteFolderStart.
                sargs[0] = e.Objects[0].Name;
                IDocument doc = e.Objects[0] as  IDocument;
                if (doc != null && (doc.IsCheckedOut || doc.IsCheckOutForced))
                    MessageBoxHelper.Get().ShowInfo(handle, LocalizedString.Get("Error.DeleteCheckOutFile", doc.Name));
                else
                    MessageBoxHelper.Get().ShowInfo(handle, LocalizedString.Get("DeleteFolderStart", sargs));
            }
            else if (e.Cause == RightsEventCauses.AddModifDocument ||    // Ajout de modification sans droit 
                     e.Cause == RightsEventCauses.CreateDocument ||      // Creation d'un document sans droit d'ajout
                     e.Cause == RightsEventCauses.Undefined) // ou un raffraichissement
                MessageBoxHelper.Get().ShowInfo(handle, LocalizedString.Get("SavePermissionDocument"));
            else
            {

                // Each object becomes a display line through Format. The cast to IFSObject
                // requires every object in the list to be one.
                if (e.Cause == RightsEventCauses.SimpleList) // Suppression d'elements sans droit de suppression sur certains
                {
                    List<string> chaine = new List<string>();
                    foreach (ISEObject sEObj in e.Objects)
                    {
                        IFSObject obj = (IFSObject)sEObj;
                        chaine.Add(Format(obj));
                    }
                    DialogResult cancel = MessageBoxHelper.Get().AskConfirm(chaine, handle, LocalizedString.Get("NotEnoughAccesRightsToDelete"));
                    // Cancel, No and Abort all count as refusal; any other answer leaves e.Stop
                    // unchanged.
                    if (cancel == DialogResult.Cancel || cancel == DialogResult.No || cancel == DialogResult.Abort)
                        e.Stop = true;
                }
                // Liste d'objet pour lesquels on n'a pas les droits necessaire
                // Message informant que les droits ne sont pas suffisants
                else if (e.Cause == RightsEventCauses.MoveList ||       // Deplacement d'elements sans droit de suppression sur un element
                         e.Cause == RightsEventCauses.Rename ||         // Renommage d'element  sans droit de d'ecriture sur le parent
                         e.Cause == RightsEventCauses.RestoreMulti ||   // Restauration d'element sans droit d'ecriture sur le parent
                         e.Cause == RightsEventCauses.RestoreOne)       // idem plural
                {
                    List<string> chaine = new List<string>();
                    foreach (ISEObject sEObj in e.Objects)
                    {
                        IFSObject obj = (IFSObject) sEObj;
                        chaine.Add(Format(obj));
                    }
                    
                    // Rename uses its cause name as the message key, MoveList uses
                    // MoveFolderToStart, and both restore causes share SavePermissionDocument.
                    if (e.Cause == RightsEventCauses.Rename)
                        MessageBoxHelper.Get().ShowInfo(chaine, handle, LocalizedString.Get(e.Cause.ToString()));
                    else if (e.Cause == RightsEventCauses.MoveList)
                        MessageBoxHelper.Get().ShowInfo(chaine, handle, LocalizedString.Get("MoveFolderToStart"));
                    else
                        MessageBoxHelper.Get().ShowInfo(chaine, handle, LocalizedString.Get("SavePermissionDocument")); 
                }
            }
        }

        #endregion
        /// <summary>
        /// Stores the marshaling control on the shared instance before returning it. A later call
        /// with another control replaces it for every user of the instance.
        /// </summary>
        public static RightLogic Get(Control container)
        {
            instance.ControlContainer = container;
            return instance;
        }

        public static RightLogic Get()
        {
            return instance;
        }

        /// <summary>
        /// Looks up each id as a folder first and, if none is found, as a document, mapping it to a
        /// pair of type tag and parent folder id. Ids that match neither are skipped. The group
        /// comes from the first element found, and later elements are not checked against it.
        /// Example: ids [F, D, X], where F is a folder under P, D is a document in folder Q and X
        /// is unknown, give {F: ("Folder", P), D: ("Docume", Q)}. A repeated id makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<Guid, Pair<string, Guid>> GetList(IList<Guid> listOfElements, out IGroup grp)
        {
            Dictionary<Guid, Pair<string, Guid>> lstFid = new Dictionary<Guid, Pair<string, Guid>>();
            grp = null;
            for (int i = 0; i < listOfElements.Count; i++)
            {
                // Charger le folder correspondant
                IFolder fold = m_fs.LoadFolderById(listOfElements[i]);
                if (fold == null)
                {
                    // charger le document si le folder n'existe pas (sinon une exception est levée)
                    IDocument doc = m_ds.LoadDocumentById(listOfElements[i]);
                    if (doc != null)
                    {
                        if (grp == null) grp = doc.Group;
                        lstFid.Add(doc.Id, new Pair<string, Guid>("Docume", doc.FolderId));
                    }
                }
                else
                {
                    // si le folder existe, ajouter le type et parentid
                    if (grp == null) grp = fold.Group;
                    lstFid.Add(fold.Id, new Pair<string, Guid>("Folder", fold.ParentId));
                }
            }
            return lstFid;
        }

        /// <summary>
        /// Starts the private DeleteList on a thread-pool thread. That worker catches and shows its
        /// own exceptions, so nothing is lost by ignoring the asynchronous result.
        /// </summary>
        private void InternalDeleteList(IntPtr hwnd = default(IntPtr), Dictionary<Guid, Pair<string, Guid>> lstFid = null, IGroup grp = null)
        {
            MethodInvoker caller = delegate
            {
                this.DeleteList(hwnd, lstFid, grp);
            };
            caller.BeginInvoke(null, null);
        }
        
        /// <summary>
        /// Same pattern for restore: UnDeleteList runs on a thread-pool thread and reports its own
        /// failures.
        /// </summary>
        private void InternalUndeleteList(ICollection<KeyValuePair<Guid, Pair<string, Guid>>> lstFid = null, IGroup grp = null)
        {
            MethodInvoker caller = delegate
            {
                this.UnDeleteList(lstFid, grp);
            };
            caller.BeginInvoke(null, null);
        }

        /// <summary>
        /// Runs on the caller's thread. CreateProgressBar is passed in so the service can request
        /// its own progress form.
        /// </summary>
        private void InternalDestroyList(Guid gid, Dictionary<Guid, string> lst, UISource uiSource)
        {
            m_fs.DestroyList(gid, lst, CreateProgressBar, uiSource);
        }
        
        /// <summary>
        /// Same pattern for moves: the worker runs on a thread-pool thread and shows its own
        /// failures.
        /// </summary>
        private void InternalMoveList(Dictionary<Guid, Pair<string, Guid>> lstFid = null, IFolder dest=null, IGroup g=null)
        {
            MethodInvoker caller = delegate
            {
                this.MoveList(lstFid, dest, g);
            };
            caller.BeginInvoke(null, null);
        }
        
        #region call by UI

        /// <summary>
        /// Worker for moves. It opens a WaitMove progress form, reads the key back from pbArgs and
        /// returns if Stop is already set. Rights are checked next, then the elements are either
        /// copied here one by one or handed to the service. Any exception that escapes ends in one
        /// error box with no owner.
        /// </summary>
        private void MoveList(Dictionary<Guid, Pair<string, Guid>> lstFid=null, IFolder dest=null, IGroup g=null)
        {
            try
            {
                ProgressBarPopArgs pbArgs = new ProgressBarPopArgs(ProgressBarTitle.WaitMove, "", 0);
                pbArgs.UISource = UISource.Undefined;
                CreateProgressBar(this, pbArgs);

                // obtain key for close the progress bar after
                int key = pbArgs.KeyProgressBar;
                if (pbArgs.Stop)
                {
                    return;
                }
                
                // Moderated groups are checked for rights. Without ADD on the destination, the
                // move is reported through the MoveTo message and cancelled by clearing lstFid.
                // Otherwise GetListRight runs ADD checks over the listed elements before the count
                // test below.
                if (g.HasModerator)
                {
                    // tester si le noeud de destination a le droit d'ajout
                    Permission perm = PermissionManager.GetPermission(dest, m_ps.Local.Id);
                    if (!perm.hasPerm(RightEnum.ADD))
                    {
                        List<ISEObject> list = new List<ISEObject>();
                        if (!perm.hasPerm(RightEnum.ADD)) list.Add(dest);
                        RightsEventArgs ev = new RightsEventArgs(list, m_ps.Local, false, RightsEventCauses.MoveTo);
                        ev.UISource = UISource.Undefined;
                        noRightsEvent_Result(this, ev);
                        lstFid.Clear();
                    }
                    else
                    {
                        m_fs.GetListRight(true, RightEnum.ADD, lstFid, m_ps.Local, UISource.Undefined);
                    }
                }
                // An empty list, whether empty from the start or after the rights checks, only
                // closes the progress form.
                if (lstFid.Count == 0)
                {
                    ProgressBarEndArgs ev = new ProgressBarEndArgs();
                    ev.KeyProgressBar = key;
                    ev.UISource = UISource.Undefined;
                    EndProgressBar(this, ev);
                }
                else
                {
                    List<KeyValuePair<ISEObject, Exception>> copyErrors = new List<KeyValuePair<ISEObject, Exception>>();
                    
                    // If the destination belongs to another group, each element is copied into it
                    // in this method instead of going to the service, and nothing in this branch
                    // removes the source elements. Within the same group, the service's MoveListTo
                    // does the work and receives the key of the form opened above.
                    if (dest.GroupId != g.Id)
                    {
                        foreach (KeyValuePair<Guid, Pair<string, Guid>> elmt in lstFid)
                        {
                            if (elmt.Value.First == "Folder")
                            {
                                // Elements that can no longer be loaded are skipped without an
                                // error entry.
                                Folder f = (Folder) Folder.m_manager.LoadFolderById(elmt.Key);
                                if (f == null)
                                {
                                    continue;
                                }

                                try
                                {
                                    // CopyTo can report failures for single objects in its
                                    // returned list as well as by throwing; both kinds end up in
                                    // copyErrors.
                                    List<KeyValuePair<ISEObject, Exception>> errors = f.CopyTo(dest);
                                    if (errors != null)
                                        copyErrors.AddRange(errors);
                                }
                                catch (NotUniqueException)
                                {
                                    // A name clash asks the user for a new name in a RenameForm
                                    // shown modally over the main window. If the user does not
                                    // press OK, the folder is skipped and no error is recorded.
                                    RenameForm frm = (RenameForm)FormCreatorProvider.FormCreator.CreateForm(typeof(RenameForm), f.FullPath, dest, false);
                                    frm.Text = LocalizedString.Get("Title.RenameCopy");
                                    frm.Message = LocalizedString.Get("Message.ShouldRenameFolder");
                                    frm.StartFlash(true);

                                    if (frm.ShowDialog(FormCreatorProvider.MainWindow) == DialogResult.OK)
                                    {
                                        try
                                        {
                                            List<KeyValuePair<ISEObject, Exception>> errors =
                                                f.CopyToWithNewName(dest, frm.FileName);
                                            if (errors != null)
                                                copyErrors.AddRange(errors);
                                        }
                                        catch (Exception ex)
                                        {
                                            copyErrors.Add(new KeyValuePair<ISEObject, Exception>(f, ex));
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    copyErrors.Add(new KeyValuePair<ISEObject, Exception>(f, ex));
                                }
                            }
                            else if (elmt.Value.First == "Docume")
                            {
                                // Documents follow the same steps as folders, with a rename form
                                // for documents.
                                Document d = (Document)Document.m_manager.LoadDocumentById(elmt.Key);
                                if (d == null)
                                {
                                    continue;
                                }

                                try
                                {
                                    // The inner try catches only the name clash. An exception from
                                    // the renamed copy reaches the outer catch and is recorded
                                    // like any other failure.
                                    try
                                    {
                                        d.CopyTo(dest);
                                    }
                                    catch (NotUniqueException)
                                    {
                                        RenameForm frm = (RenameForm)FormCreatorProvider.FormCreator.CreateForm(typeof(RenameForm), d.FullPath, dest, true);
                                        frm.Text = LocalizedString.Get("Title.RenameCopy");
                                        frm.Message = LocalizedString.Get("Message.ShouldRenameDoc");
                                        frm.StartFlash(true);

                                        if (frm.ShowDialog(FormCreatorProvider.MainWindow) == DialogResult.OK)
                                        {
                                            d.CopyToWithNewName(dest, frm.FileName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    copyErrors.Add(new KeyValuePair<ISEObject, Exception>(d, ex));
                                }
                            }
                        }

                        // The form is closed once, after every element has been tried, whether or
                        // not any copy failed.
                        ProgressBarEndArgs ev = new ProgressBarEndArgs();
                        ev.KeyProgressBar = key;
                        ev.UISource = UISource.Undefined;
                        EndProgressBar(this, ev);
                        
                        // On transmet une erreur apres la fin de la progressbar
                        if (copyErrors.Count > 0)
                        {
                            // The message lists one indented name for each failed object. Each
                            // failure's id and exception also go to the trace output.
                            StringBuilder errMsg = new StringBuilder(LocalizedString.Get("Error.Copy.Elements"));
                            errMsg.AppendLine();
                            foreach (KeyValuePair<ISEObject, Exception> errors in copyErrors)
                            {
                                Trace.WriteLine("!> err_during_cp: " + errors.Key.Id + " -> " + errors.Value);
                                errMsg.AppendFormat("    {0}\n", errors.Key.Name);
                            }
                            MessageBoxHelper.Get().ShowError(errMsg.ToString());
                        }
                    }
                    else
                    {
                        // Déplacement des dossiers selon lstFid
                        // Sur le service local sans gestion de la progress bar
                        m_fs.MoveListTo(g.Id, dest.Id, lstFid, m_ps.Local.Id, key);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex);
            }
        }

        /// <summary>
        /// Worker for restore. It opens a WaitDelete progress form and keeps only the type tag for
        /// each id, dropping the parent ids. It then passes that map with the key to UndeleteList;
        /// if there is nothing to restore, it closes the form at once.
        /// </summary>
        private void UnDeleteList(ICollection<KeyValuePair<Guid, Pair<string, Guid>>> lstFid = null, IGroup grp = null)
        {
            try
            {
                ProgressBarPopArgs pbArgs = new ProgressBarPopArgs(ProgressBarTitle.WaitDelete, "", 0);
                pbArgs.UISource = UISource.Undefined;

                CreateProgressBar(this, pbArgs);

                // obtain key for close the progress bar after
                int key = pbArgs.KeyProgressBar;
                if (pbArgs.Stop) return;

                Dictionary<Guid, string> lst = new Dictionary<Guid, string>();
                if (lstFid.Count != 0)
                {
                    foreach (KeyValuePair<Guid, Pair<string, Guid>> f in lstFid)
                    {
                        lst.Add(f.Key, f.Value.First);
                    }
                    m_fs.UndeleteList(grp.Id, lst, m_ps.Local.Id, key);
                }
                else
                {
                    ProgressBarEndArgs ev = new ProgressBarEndArgs();
                    ev.KeyProgressBar = key;
                    EndProgressBar(this, ev);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex);
            }
        }


        /// <summary>
        /// Worker for deletion. It records hwnd as owner and refuses the whole request if any
        /// listed document is still open. It then opens the progress form, runs the DELETE rights
        /// check over lstFid and passes what remains, with the key, to the service.
        /// </summary>
        private void DeleteList(IntPtr hwnd = default(IntPtr), Dictionary<Guid, Pair<string, Guid>> lstFid = null, IGroup grp = null)
        {
            try
            {
                // Set first, so that rights messages raised during GetListRight and the progress
                // form below use this window as owner.
                handle = hwnd;

                // Tester que pas de doc en cours d'édition dans lstFid
                if (lstFid.Count != 0)
                {
                    foreach (Guid guid in lstFid.Keys)
                    {
                        // Only entries not tagged "Folder" are checked. One document still open,
                        // looked up by full path in the document logic, cancels the deletion of
                        // every listed element with an alert.
                        if (lstFid[guid].First != "Folder")
                        {
                            IDocument doc = m_ds.LoadDocumentById(guid);
                            if (doc != null)
                            {
                                if (UILogicSingleton.GetDocumentLogic().IsDocStillOpen(doc.FullPath))
                                {
                                    MessageBoxHelper.Get().ShowAlert(hwnd, LocalizedString.Get("Message.UndoCheckOutDocOpen", doc.Name));
                                    return;
                                }
                            }
                        }
                    }
                }
                ProgressBarPopArgs pbArgs = new ProgressBarPopArgs(ProgressBarTitle.WaitDelete, "", 0);
                pbArgs.UISource = UISource.Undefined;

                CreateProgressBar(this, pbArgs);

                // obtain key for close the progress bar after
                int key = pbArgs.KeyProgressBar;
                if (pbArgs.Stop) return;
                
                m_fs.GetListRight(true, RightEnum.DELETE, lstFid, m_ps.Local, UISource.Undefined);
                if (lstFid.Count != 0)
                {
                    m_fs.DeleteList(grp.Id, lstFid, m_ps.Local.Id, key);
                }
                else
                {
                    ProgressBarEndArgs ev = new ProgressBarEndArgs();
                    ev.UISource = UISource.Undefined;
                    ev.KeyProgressBar = key;
                    EndProgressBar(this, ev);
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(IntPtr.Zero, ex);
            }
        }

        /// <summary>
        /// Listener Remove PG
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void removeProgressBar(object sender, EventArgs e)
        {
            // Runs when a progress form closes. Its key moves from containerFolder to
            // closedProgressBarKeys, so the running job learns on its next event to stop. The loop
            // breaks right after Remove because changing the dictionary while enumerating it would
            // throw on the next step. EndProgressBar clears closedProgressBarKeys after closing a
            // form, so a key added here during that close does not stay behind.
            lock (containerFolder)
            {
                foreach (int cle in containerFolder.Keys)
                {
                    if (containerFolder[cle] == sender)
                    {
                        this.closedProgressBarKeys.Add(cle);
                        containerFolder.Remove(cle);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Retourner une clé disponible dans la liste des progressbar actuelles
        /// </summary>
        /// <returns>clé disponible</returns>
        private int GetProgressBarKey()
        {
            // Keys are negative and searched downward from -1, skipping keys in use and keys still
            // in closedProgressBarKeys. Example: with -1 open and -2 closed but not yet
            // acknowledged, the result is -3.
            int i = -1;
            while (containerFolder.ContainsKey(i) || this.closedProgressBarKeys.Contains(i))
                --i;
            return i;
        }


        private void ChangeProgressBarToWait(string title, ref ProgressBarPopArgs e)
        {
            int key;
            // Every Wait request creates a new form of type Delete whatever the operation, and the
            // title set below tells them apart. Closed is hooked before Show, so closing the form
            // at any time records its key.
            containerFolder.Add(key = GetProgressBarKey(), SEProgamFormContainer.Create(ProgressBarType.Delete));
            containerFolder[key].Closed += removeProgressBar;
            // The owner window comes from handle, the last window given to a delete.
            containerFolder[key].Show(InternalWin32Window.FromHandle(handle));
            containerFolder[key].ChangeApparence(LocalizedString.Get("Title." + title));
            // The new key goes back to the worker through the args.
            e.KeyProgressBar = key;
        }

        /// <summary>
        /// Création de la barre de progression pour les traitements de copie et de transfert
        /// </summary>
        /// <param name="sender">Service s'étant occupé des objet</param>
        /// <param name="e">Evenement de création de barre de progression</param>
        private void CreateProgressBar(object sender, ProgressBarPopArgs e)
        {
            // Events tied to another UI source are ignored. Off the container's UI thread, the
            // method calls itself again on that thread through a synchronous Invoke, so the caller
            // can read the key once Invoke returns. On that thread, or with no container set, it
            // acts on the title: Wait titles create a form with a new key, and Progress titles
            // update the form whose key the args already carry. Purge progress and emptying the
            // bin reuse the Delete title, and other titles do nothing.
            if(e.UISource != UISource.Undefined) return;
            // Provoquer la création de la progress bar sur le thread application 
            // quand on arrive sur les threads services
            MethodInvoker caller = delegate
            {
                this.CreateProgressBar(sender, e);
            };

            // Si le control d'affichage est trouvé
            if (ControlContainer != null && ControlContainer.InvokeRequired)
            {
                ControlContainer.Invoke(caller);
            }
            else if (e.Title == ProgressBarTitle.WaitMove)
            {
                ChangeProgressBarToWait("Move", ref e);
            }
            else if (e.Title == ProgressBarTitle.ProgressMove)
            {
                ChangeProgressBarToProgress("Move", ref e);
            }
            else if (e.Title == ProgressBarTitle.WaitDelete)
            {
                ChangeProgressBarToWait("Delete", ref e);
            }
            else if (e.Title == ProgressBarTitle.ProgressDelete)
            {
                ChangeProgressBarToProgress("Delete", ref e);
            }
            else if (e.Title == ProgressBarTitle.WaitUndelete)
            {
                ChangeProgressBarToWait("Undelete", ref e);
            }
            else if (e.Title == ProgressBarTitle.ProgressUndelete)
            {
                ChangeProgressBarToProgress("Undelete", ref e);
            }
            else if (e.Title == ProgressBarTitle.ProgressPurge)
            {
                ChangeProgressBarToProgress("Delete", ref e);
            }
            else if (e.Title == ProgressBarTitle.WaitEmptyBin)
            {
                ChangeProgressBarToWait("Delete", ref e);
            }
        }

        private void ChangeProgressBarToProgress(string title, ref ProgressBarPopArgs e)
        {
            // If the user closed the form, this update sets Stop and releases the key. The check
            // comes first, so a stopped job does not touch containerFolder.
            lock (closedProgressBarKeys)
            {
                if (closedProgressBarKeys.Contains(e.KeyProgressBar))
                {
                    e.Stop = true;
                    closedProgressBarKeys.Remove(e.KeyProgressBar);
                    return;
                }
            }
            lock (containerFolder)
            {
                if (containerFolder.ContainsKey(e.KeyProgressBar))
                {
                    // si aucun nombre de fichier supprimé, la progress bar (item) n'est pas affiché correctement
                    // donc on la detruit, evite appel temporaire PurgeList
                    if (e.NbFiles == 0)
                    {
                        // The form is closed on its own thread when needed. The key is copied into
                        // tmp for the delegate, and the entry is removed after Invoke returns.
                        if (containerFolder[e.KeyProgressBar].InvokeRequired)
                        {
                            int tmp = e.KeyProgressBar;
                            containerFolder[e.KeyProgressBar].Invoke(new MethodInvoker(delegate { containerFolder[tmp].Close(); }));
                            containerFolder.Remove(tmp);
                        }
                        else
                        {
                            containerFolder[e.KeyProgressBar].Close();
                            containerFolder.Remove(e.KeyProgressBar);
                        }
                    }
                    else
                    {
                        // Otherwise the form receives the total file count, then an apparence
                        // array made of "1" and the content, then the localized title for the
                        // operation.
                        containerFolder[e.KeyProgressBar].ItemCount = e.NbFiles;
                        containerFolder[e.KeyProgressBar].ChangeApparence(new string[] { "1", e.Content });
                        containerFolder[e.KeyProgressBar].ChangeApparence(LocalizedString.Get("Title." + title));
                    }
                }
            }
        }

        #endregion
        #region Exception treatement

        /// <summary>
        /// Static handler for folder service exceptions. It shows the service's message and
        /// arguments in an error box, and only for events not tied to another UI source.
        /// </summary>
        private static void ExceptionTreatement(object sender, ExceptionEventArg e)
        {
            // Exclure les traitements hors de cette couche (avec UISource undefined et non pas les autres domaines)
            if (e.UISource != UISource.Undefined) return;

            MessageBoxHelper.Get().ShowError(e.Message, e.Args);
        }

        #endregion
        #region ProgressBar Management

        /// <summary>
        /// Ajout d'un fichier traité par le thread en cours à la barre de progression
        /// </summary>
        /// <param name="sender">Service s'étant occupé des objet</param>
        /// <param name="e">Evenement d'update la progress bar</param>
        private void AddFileToProgressBar(object sender, ProgressBarAddArgs e)
        {
            // Works in order. A closed form's key turns this event into a stop request for the
            // service and releases the key; otherwise the matching form advances with the
            // processed object; an unknown key is ignored.
            if (e.UISource != UISource.Undefined) return;
            lock (closedProgressBarKeys)
            {
                if (closedProgressBarKeys.Contains(e.KeyProgressBar))
                {
                    e.Stop = true;
                    closedProgressBarKeys.Remove(e.KeyProgressBar);
                    return;
                }
            }
            lock (containerFolder)
            {
                if (containerFolder.ContainsKey(e.KeyProgressBar))
                    // mise à jour de la progress bar avec le srcFile (objet)
                    containerFolder[e.KeyProgressBar].Progress(e.Object as IFSObject, null);
            }
        }

        /// <summary>
        /// Arret de la création des fichiers sur la couche réseau après l'arret définitif de la création des fichiers
        /// </summary>
        /// <param name="sender">Service s'étant occupé des objet</param>
        /// <param name="e">Evenement de mise à jour la progress bar</param>
        private void EndProgressBar(object sender, ProgressBarEndArgs e)
        {
            // Closes and forgets the form for this key, then removes the key from
            // closedProgressBarKeys so GetProgressBarKey can hand it out again. Both steps do
            // nothing for an unknown key, so ending the same key twice has no further effect.
            if (e.UISource != UISource.Undefined) return;
            lock (containerFolder)
            {
                if (containerFolder.ContainsKey(e.KeyProgressBar))
                {
                    // Destruction de la progressbar finalement
                    containerFolder[e.KeyProgressBar].Close();
                    containerFolder.Remove(e.KeyProgressBar);
                }
            }

            lock (closedProgressBarKeys)
            {
                if (closedProgressBarKeys.Contains(e.KeyProgressBar))
                {
                    closedProgressBarKeys.Remove(e.KeyProgressBar);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the shared instance stays
        /// reachable by remote callers for the life of the application domain.
        /// </summary>
        public override Object InitializeLifetimeService() { return (null); }
    }
}
