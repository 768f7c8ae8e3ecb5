/*
 * Drives the user-facing side of group operations: unlocking password-protected groups, leaving,
 * asking to join, deleting, archiving to a zip file, and showing group forms and instant messages.
 * The group and peer services are fetched once in the constructor and used by every action, and
 * most actions ask the user through message boxes or dialogs before changing a group. Archiving
 * runs in stages. A confirmation and a save dialog come first, then a delegate invoked
 * asynchronously starts a worker thread that collects readable documents into a zip while a task
 * bar tracks it. Closing that task bar aborts the thread and, once the zip is complete, can delete
 * the group.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SEInterfaces.UILogic;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.ToolBox;
using System.Security.Cryptography;
using System.IO;
using Com.EltaNex.Common.Localization;
using System.Windows.Forms;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.VirtualSpaceService;
using System.Collections;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.CalneDex;
using System.Threading;
using UILogic.ProgressBar;
using CustomUIControls;
using static global::Windows.WindowsHelper;
using System.Diagnostics;
using SEInterfaces.MsgBox;
using Com.EltaNex.Common.PeerService;
using UILogic.Forms;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Applications.Forms;

namespace UILogic
{
    public class GroupLogic : MarshalByRefObject, IGroupLogic
    {
        private readonly IGroupService m_gs;
        private readonly Com.EltaNex.Common.PeerService.IPeerService m_ps;
        /// <summary>
        /// Created once in the constructor and reused for every PasswordCheck hash.
        /// </summary>
        private readonly HashAlgorithm m_hashAlgorithm;

        //Ne pas GC la classe!!!
        public override Object InitializeLifetimeService()
        {
            //must return null if we want the object never expires (infini)
            return null;
        }

        internal GroupLogic()
        {
            this.m_gs = Com.EltaNex.Common.GroupService.GroupServiceSingleton.Get();
            this.m_ps = Com.EltaNex.Common.PeerService.PeerServiceSingleton.Get();
            this.m_hashAlgorithm = HashAlgorithm.Create("MD5");
        }

        /// <summary>
        /// Loads the group, unlocks its key material into Credit and sets AccessGranted. A wrong or
        /// empty password surfaces as a rethrown exception with AccessGranted reset to false, not
        /// as a false return.
        /// </summary>
        public bool PasswordCheck(Guid groupId, string password)
        {
            IGroup grp = this.m_gs.LoadGroupById(groupId);
            Assert.IsValid(grp);

            if (grp.PasswordRequired)
            {
                try
                {
                    Assert.False(string.IsNullOrEmpty(password), "password");
                    // The hex string of the MD5 digest of the ASCII bytes must match grp.Password
                    // exactly, so the stored value has to use the same hex format.
                    string hash = SymmetricHelper.ArrayToHexString(this.m_hashAlgorithm.ComputeHash(Encoding.ASCII.GetBytes(password)));
                    if (grp.Password != hash)
                        throw new Exception("Invalid password");
                    SymmetricAlgorithm sa = SymmetricAlgorithm.Create("RC2");
                    // The RC2 key is derived from the password with SHA1 through SymmetricHelper,
                    // so only the right password can decrypt the stored Key and IV below.
                    byte[] key = SymmetricHelper.CreatePasswordKey(password, "RC2", "SHA1");
                    sa.Key = key;
                    byte[] iv = new byte[sa.BlockSize / 8];
                    // The IV is the first BlockSize/8 bytes of the group id GUID. With RC2's
                    // 64-bit block that is the first 8 of the GUID's 16 bytes.
                    Array.Copy(grp.Id.ToByteArray(), iv, sa.BlockSize / 8);
                    sa.IV = iv;
                    byte[] newKey = SymmetricHelper.DeCryptData(sa, grp.Key, 0, grp.Key.Length);
                    byte[] newIV = SymmetricHelper.DeCryptData(sa, grp.IV, 0, grp.IV.Length);
                    // Credit receives the decrypted key at offset 0 and the IV right after it. For
                    // example, a 16-byte key puts the IV at offset 16. If Credit is too short,
                    // Array.Copy throws and the catch clears access.
                    Array.Copy(newKey, 0, grp.Credit, 0, newKey.Length);
                    Array.Copy(newIV, 0, grp.Credit, newKey.Length, newIV.Length);
                    grp.AccessGranted = true;
                }
                catch
                {
                    grp.AccessGranted = false;
                    throw;
                }
            }
            else
            {
                // Groups without a password keep Key and IV unencrypted, and they are copied into
                // Credit with the same key-then-IV layout.
                Array.Copy(grp.Key, 0, grp.Credit, 0, grp.Key.Length);
                Array.Copy(grp.IV, 0, grp.Credit, grp.Key.Length, grp.IV.Length);
                grp.AccessGranted = true;
            }

            // Runs on both branches, after AccessGranted has been set, so the service sees the
            // unlocked state.
            this.m_gs.SecuredWelcomePeerRemoteChecked(grp);
            return grp.AccessGranted;
        }

        /// <summary>
        /// A group id that does not resolve is ignored silently. The Assert requires the local peer
        /// to be a member and, in non-public groups, not a moderator.
        /// </summary>
        public void LeaveGroup(Guid gid, IntPtr ownerHanlde)
        {
            IGroup grp = this.m_gs.LoadGroupById(gid);
            if (grp != null)
            {
                Assert.True(grp.IsMember(this.m_ps.Local)
                    && (grp.Type == GroupType.Public || !grp.IsModerator(this.m_ps.Local)));
                IWin32Window parent = InternalWin32Window.FromHandle(ownerHanlde);
                // There are two prompts in a row. Declining the confirmation, cancelling the
                // message editor or leaving the message null each abort without leaving.
                DialogResult dr = MessageBoxHelper.Get().AskConfirm(ownerHanlde, "se_confirm_msg");
                if (dr == DialogResult.Yes)
                {
                    MessageEditor m = new MessageEditor();
                    m.DefaultMessage = LocalizedString.Get("default_msg");
                    m.StartFlash(true);
                    if (m.ShowDialog(parent) != DialogResult.OK || m.Message == null)
                        return;
                    grp.Leave(this.m_ps.Local, m.Message);
                }
            }
        }

        /// <summary>
        /// Uses the standard yes/no confirmation before archiving.
        /// </summary>
        public void Archive(Guid groupId, IntPtr ownerHanlde)
        {
            this.Archive(groupId, ownerHanlde, true);
        }

        public void AskForJoin(IGroup grp)
        {
            IPeer local = this.m_ps.Local;
            Assert.IsValid(grp);
            // Members and revoked peers get an alert and no request is sent.
            if (grp.IsMember(local))
            {
                MessageBoxHelper.Get().ShowAlert("invalid_group");
                return;
            }

            if (grp.IsRevoked(local.Id))
            {
                MessageBoxHelper.Get().ShowAlert("cannot_join_revoked");
                return;
            }

            MessageEditor m = new MessageEditor();
            m.DefaultMessage = LocalizedString.Get("default_msg");
            m.StartFlash(true);
            if (m.ShowDialog() == DialogResult.OK)
            {
                // The join request carries Guid.Empty and GroupAction.Undefined plus the user's
                // message, which is passed even if null. Cancelling the editor sends nothing.
                grp.AskForAction(local, Guid.Empty, GroupAction.Undefined, m.Message);
            }
        }

        /// <summary>
        /// Returns the IAsyncResult of the queued archive delegate, or null when the group is
        /// missing, the user declines, or the save dialog is cancelled. With deleteGroup set,
        /// declining either prompt deletes the group at once. Choosing to archive defers deletion
        /// to taskBar_Closed.
        /// </summary>
        private IAsyncResult InternalArchive(Guid groupId, IntPtr ownerHanlde, bool yesNo, bool deleteGroup)
        {
            IGroup grp = this.m_gs.LoadGroupById(groupId);
            if (grp != null)
            {
                IWin32Window parent = InternalWin32Window.FromHandle(ownerHanlde);
                DialogResult rst;
                if (yesNo)
                    rst = MessageBoxHelper.Get().AskConfirm(ownerHanlde, "Message.Confirm.ArchiveGrp", grp.Name);
                else
                {
                    Dictionary<string, object> buttons = new Dictionary<string, object>();
                    buttons.Add("Button.No", DialogResult.No);
                    buttons.Add("Button.Yes", DialogResult.Yes);
                    // This custom box lists No before Yes, and the value attached to the chosen
                    // button is cast back to a DialogResult.
                    rst = (DialogResult)MessageBoxHelper.Get().ShowMessageBox(ownerHanlde, LocalizedString.Get("Message.Confirm.ArchiveGrp"), LocalizedString.Get("se_confirm"), buttons, MessageBoxIcon.Question, null);
                }
                if (rst == DialogResult.Yes)
                {
                    MethodInvoker mi = null;

                    List<IFSObject> fsos = new List<IFSObject>();
                    // Only the root folder is queued; FindFilePaths walks the rest of the tree
                    // recursively.
                    fsos.Add(grp.RootFolder);
                    SaveFileDialog fd = new SaveFileDialog();
                    fd.AddExtension = true;
                    fd.DefaultExt = ".zip";
                    fd.CheckPathExists = true;
                    fd.RestoreDirectory = true;
                    fd.Filter = "(*.zip)|*.zip";
                    fd.Title = LocalizedString.Get("Title.Archive");
                    if (fd.ShowDialog(parent) == DialogResult.OK)
                    {
                        if (mi == null)
                            mi = () => Archive(grp, fd.FileName, fsos, parent, deleteGroup);
                        // BeginInvoke runs the static Archive on a thread-pool thread with the
                        // group as async state. Archive then starts its own worker thread.
                        return mi.BeginInvoke(null, grp);
                    }
                    else if (deleteGroup)
                        grp.Delete();
                }
                else if (deleteGroup)
                    grp.Delete();
            }
            return null;
        }

        public void Archive(Guid groupId, IntPtr ownerHanlde, bool yesNo)
        {
            // The IAsyncResult is discarded, so callers cannot wait for the archive.
            InternalArchive(groupId, ownerHanlde, yesNo, false);
        }

        /// <summary>
        /// Returns false only when the user declines the confirmation. Success, errors (shown to
        /// the user) and non-member groups, where nothing happens, all return true.
        /// </summary>
        public bool Delete(Guid groupId, IntPtr ownerHandle)
        {
            try
            {
                IGroup grp = this.m_gs.LoadGroupById(groupId);
                Assert.IsValid(grp);
                // A registered member is offered an archive and the group is then deleted through
                // the service. An unregistered member only removes the group locally.
                if (grp.IsMember(m_ps.Local) && grp.AmRegistered == true)
                {
                    DialogResult dr = MessageBoxHelper.Get().AskConfirm(ownerHandle, "Message.Confirm.Destroy", grp.Name);
                    if (dr != DialogResult.Yes)
                        return false;
                    if (grp.PasswordRequired)
                    {
                        grp.AccessGranted = false;
                        grp.CommitLocally(); // otherwise access is granted and we remain as member

                    }
                    // If the user archives, the group is deleted only when the zip completes. A
                    // failed archive leaves the group in place.
                    InternalArchive(groupId, ownerHandle, false, true);
                }
                else if (grp.IsMember(m_ps.Local) && grp.AmRegistered == false)
                {
                    DialogResult dr = MessageBoxHelper.Get().AskConfirm(ownerHandle, "Message.Confirm.Destroy", grp.Name);
                    if (dr != DialogResult.Yes)
                        return false;
                    if (grp.PasswordRequired)
                    {
                        grp.AccessGranted = false;
                        grp.CommitLocally(); // otherwise access is granted and we remain as member

                    }
                    grp.DeleteLocally();
                }
            }
            catch (Exception e)
            {
                MessageBoxHelper.Get().ShowError(ownerHandle, e);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Returns immediately; the form is built and shown on a thread-pool thread.
        /// </summary>
        public void ShowGroupForm(Guid groupId, IntPtr ownerHanlde, bool showAsDialog)
        {
            MethodInvoker mi = () => InternalShowGroupForm(groupId, ownerHanlde, showAsDialog);
            mi.BeginInvoke(null, null);
        }

        private void InternalShowGroupForm(Guid groupId, IntPtr ownerHanlde, bool showAsDialog)
        {
            IGroup grp = this.m_gs.LoadGroupById(groupId);
            UILogic.Forms.GroupForm form = new GroupForm();
            form.Init(this.m_ps, this.m_gs, this, grp);
            if(showAsDialog)
                form.ShowDialog(InternalWin32Window.FromHandle(ownerHanlde));
            else
                form.Show(InternalWin32Window.FromHandle(ownerHanlde));

            // Close runs as soon as ShowDialog or Show returns.
            form.Close();            
        }


        /// <summary>
        /// Builds two parallel lists, l and dt, where entry i of each describes the same file. The
        /// one-element completed array lets the worker and taskBar_Closed share the success flag
        /// through the task bar state.
        /// </summary>
        private static void Archive(IGroup grp, string archivePath, IEnumerable<IFSObject> fsos, IWin32Window parent, bool deleteGroup)
        {
            List<string> l = new List<string>();
            List<DateTime> dt = new List<DateTime>();
            ITaskBar taskBar = TaskBarManager.Get(TaskBarType.Predefined, "group.archiving");
            bool[] completed = new bool[1];

            Thread archivingThread = new Thread(delegate()
            {
                try
                {
                    foreach (IFSObject fso in fsos)
                    {
                        if (fso != null)
                        {
                            // Roots are checked for the List right of the local peer;
                            // FindFilePaths checks each nested item again.
                            Permission ePerm = PermissionManager.GetPermission(fso, Data.PeerId);
                            if (ePerm.hasPerm(RightEnum.List))
                            {
                                // Roots start with an empty basePath, so their entries end with a
                                // bare "|".
                                FindFilePaths(l, dt, "", fso);
                            }
                        }
                    }

                    FileHelper.CreateZipFile(l, dt, archivePath);
                    // The flag is set only after the zip is written, so an exception leaves it
                    // false.
                    completed[0] = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("!> Archive error. Cannot create archive {0}. raison: {1}", archivePath, ex.Message));
                }
                finally
                {
                    // Closing from the worker raises taskBar_Closed on success and on failure
                    // alike.
                    taskBar.Close();
                }
            });
            taskBar.Tag = grp;
            // These keys must match the ones taskBar_Closed reads.
            taskBar.State.Add("thread", archivingThread);
            taskBar.State.Add("delete", deleteGroup);
            taskBar.State.Add("completed", completed);
            taskBar.Closed += taskBar_Closed;

            archivingThread.Start();

            TaskBarManager.Open(taskBar, parent);
        }

        /// <summary>
        /// Handles both a user cancel and the worker closing its own task bar. Any failure of the
        /// abort attempt is swallowed.
        /// </summary>
        private static void taskBar_Closed(object sender, EventArgs e)
        {
            ITaskBar tb = sender as ITaskBar;
            if (tb != null)
            {
                try
                {
                    Thread t = tb.State["thread"] as Thread;
                    if (t != null)
                        t.Abort();
                }
                catch (Exception)
                {

                }
                IGroup grp = tb.Tag as IGroup;
                bool[] completed = tb.State["completed"] as bool[];
                // Only a finished zip shows the info message and allows the deferred delete.
                // Exceptions from Delete are swallowed.
                if (grp != null && completed != null && completed[0])
                {
                    MessageBoxHelper.Get().ShowInfo("Message.ArchivegroupFinished", grp.Name);
                    try
                    {
                        if ((bool)tb.State["delete"])
                            grp.Delete();

                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Renames a document whose file name is already taken by an entry with the same basePath.
        /// For example, path C:\x\report.pdf with the entry "C:\y\report.pdf|/docs" and basePath
        /// "/docs" becomes C:\x\report.1.pdf.
        /// </summary>
        private static string ResolveCollusion(string path, List<string> paths, string basePath)
        {
            string newPath = path;

            if (paths == null || paths.Count == 0)
                return path;

            List<string> result = paths.FindAll(delegate(string onePath)
            {
                // Only entries tagged with the same basePath can collide, and the suffix match
                // ignores case.
                if (onePath.EndsWith("|" + basePath, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                return false;
            });

            if (result != null && result.Count > 0)
            {
                int i = 0;
                string fileName = Path.GetFileName(path);
                string extension = Path.GetExtension(path);
                string filenameWoExt = Path.GetFileNameWithoutExtension(path);
                // Entries are compared in insertion order against the current name. With
                // report.pdf and then report.1.pdf already present, i reaches 2 and the result is
                // report.2.pdf.
                foreach (string rPath in result)
                {
                    // The real path is the text before the first "|" of an entry.
                    string oPath = rPath.Substring(0, rPath.IndexOf("|"));
                    string one = Path.GetFileName(oPath);
                    // string.Equals compares ordinally, so unlike the basePath match this
                    // comparison is case-sensitive.
                    if (fileName.Equals(one))
                    {
                        i++;
                        fileName = string.Format("{0}.{1}{2}", filenameWoExt, i, extension);
                    }
                }

                // The renamed file stays in the document's own directory and is written there by
                // FindFilePaths.
                newPath = Path.Combine(Path.GetDirectoryName(path), fileName);
            }

            return newPath;
        }

        /// <summary>
        /// Recursively appends "fullPath|basePath" entries and update dates for every complete,
        /// non-deleted document the local peer may list. Subfolders extend basePath as "" → "/Sub"
        /// → "/Sub/Inner".
        /// </summary>
        private static void FindFilePaths(List<string> paths, List<DateTime> dt, string basePath, IFSObject fso)
        {
            if (fso != null)
            {
                if (fso.IsDeleted)
                    return;

                Permission ePerm = PermissionManager.GetPermission(fso, Data.PeerId);
                // Without List permission on a folder, its whole subtree is skipped.
                if (ePerm.hasPerm(RightEnum.List))
                {
                    if (fso is IFolder)
                    {
                        foreach (IDocument d in ((IFolder)fso).Documents)
                        {
                            if (!d.IsDeleted && d.IsComplete)
                            {
                                try
                                {
                                    string fullPath = d.FullPath;
                                    ePerm = PermissionManager.GetPermission(d, Data.PeerId);
                                    if (ePerm.hasPerm(RightEnum.List))
                                    {
                                        // Collision resolution happens before the existence check,
                                        // so a renamed copy is written under its new name.
                                        fullPath = ResolveCollusion(fullPath, paths, basePath);
                                        if (!File.Exists(fullPath))
                                            FileSystemManager.SaveLatestReleaseOnFS(d, fullPath, false);
                                        // Both lists are appended only after any save succeeds,
                                        // which keeps dt aligned with paths. A failing document is
                                        // traced and skipped, and the walk continues.
                                        dt.Add(d.DateUpdate);
                                        paths.Add(fullPath + "|" + basePath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine(string.Format("!> Archive error. Cannot generate file {0}. id={1}. raison: {2}", d.FullPath, d.Id, ex.Message));
                                }
                            }
                        }
                        foreach (IFolder f in ((IFolder)fso).Folders)
                            FindFilePaths(paths, dt, basePath + "/" + f.Name, f);
                    }
                    else if (fso is IDocument)
                    {
                        // A document passed in directly keeps its own FullPath, with no collision
                        // resolution, and is saved through SaveOnFS when missing.
                        IDocument d = (IDocument)fso;
                        if (!d.IsDeleted && d.IsComplete)
                        {
                            try
                            {
                                if (!File.Exists(fso.FullPath))
                                    ((IDocument)fso).SaveOnFS();
                                dt.Add(fso.DateUpdate);
                                paths.Add(fso.FullPath + "|" + basePath);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(string.Format("!> Archive error. Cannot generate file {0}. id={1}. raison: {2}", d.FullPath, d.Id, ex.Message));
                            }
                        }
                    }
                }
            }
        }

        public void ShowMessage(IInstantMessage msg, IntPtr ownerHandle)
        {
            if (msg == null)
                return;
            // When the handle maps to a control on another thread, the call re-enters itself
            // through Invoke on the owner's thread and returns. A zero or unknown handle shows the
            // form on the current thread.
            if (ownerHandle != IntPtr.Zero)
            {
                Control ownerControl = Control.FromHandle(ownerHandle);
                if (ownerControl != null && ownerControl.InvokeRequired)
                {
                    MethodInvoker mi = () => ShowMessage(msg, ownerHandle);
                    ownerControl.Invoke(mi);
                    return;
                }
            }
            MessageForm frm = new MessageForm();
            IPeer src = m_ps.LoadPeerById(msg.From);
            IGroup grp = m_gs.LoadGroupById(msg.GroupId);
            frm.Title = LocalizedString.Get("msg_title");
            // The receive date, in local time and in parentheses, is appended after the
            // sender/group text built below. An unknown group is shown as "???".
            frm.Comment = " (" + msg.DateReceive.ToLocalTime().ToString() + ")";
            if (src != null)
                frm.Comment = LocalizedString.Get("msg_from_to_group_title", src.Name, grp == null ? "???" : grp.Name) + frm.Comment;
            else
                frm.Comment = LocalizedString.Get("msg_to_group_title", grp == null ? "???" : grp.Name) + frm.Comment;
            frm.Message = msg;
            // A reply typed in the form is sent by OnSendRequired.
            frm.SendRequired += OnSendRequired;
            frm.Show();
        }

        /// <summary>
        /// Sends the reply to the peer who sent the original message. An unknown sender is ignored,
        /// and send failures are only traced.
        /// </summary>
        private void OnSendRequired(object sender, MessageAnswerEventArgs e)
        {
            try
            {
                IPeer to = m_ps.LoadPeerById(e.Source.From);
                if (to != null)
                    to.SendMessage(e.Content);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("oarqrd_g: " + ex);
            }
        }
    }
}
