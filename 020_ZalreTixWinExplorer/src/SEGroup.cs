/*
 * Represents a remote group as a shell folder keyed by the group's Guid. Most members read the
 * group through the RemoteGroup property, guard the call with remoteHelper.CanRemoteConnect,
 * swallow RemotingException and show other errors. GetChildren and GetCustomView take the local
 * peer's view of the group from GroupService.GetGroupInformation. Entry and READ permission decide
 * whether subfolders, the group's recycle bin and documents are listed, or whether a message view
 * replaces the listing. Registration, revocation, leaving, access and group type together choose
 * both the icon index and the icon file.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;

using GalleNia.EZNamespaceExtensions;
using ZalreTixWinExplorer.Helper.View;
using ZalreTixWinExplorer.Helper.Column;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.GroupService;
using ZalreTixWinExplorer.Helper.Icon;
using SEInterfaces.Remotable;
using ZalreTixWinExplorer.Helper.Forms;
using ZalreTixWinExplorer.Helper.CommonImp;
using ZalreTixWinExplorer.Helper;

#endregion

namespace ZalreTixWinExplorer
{
    public class SEGroup : SEFolderNode, SEItemInterface
    {
        private Guid id;
        private bool canSerialize = false;

        public SEGroup(Guid id) : base (true)
        {
            this.id = id;
        }

        public override IRemoteGroup RemoteGroup
        {
            // Calls GroupService.GetGroupById on every access; this class keeps no copy of the
            // group.
            get { return GroupService.GetGroupById(Id); }
        }

        public IRemoteFolder RemoteFolder
        {
            // Resolves the group's root folder through RootFolderId, so it needs RemoteGroup to be
            // non-null.
            get { return FolderService.GetFolderById(RemoteGroup.RootFolderId); }
        }

        internal bool CanSerialize
        {
            get { return canSerialize; }
            set { canSerialize = value; }
        }

        public override Guid Id
        {
            get { return id; }
        }

        public override ItemType Type
        {
            get { return ItemType.Group; }
        }

        public override ShellColumn[] GetColumns()
        {
            return SEShellColumnBuilder.Get().FolderFileColumns;
        }

        /// <summary>
        /// Returns the group's tooltip text, or an empty string when offline or when any exception
        /// is thrown.
        /// </summary>
        public override String GetInfoTip()
        {
            String toolTips = String.Empty;
            try
            {
                if (remoteHelper.CanRemoteConnect)
                {
                    toolTips = RemoteGroup.ToolTips;
                }
            }
            catch (Exception)
            {
                toolTips = String.Empty;
            }
            return toolTips;
        }

        /// <summary>
        /// Groups are ordered by creation date with the arguments reversed. If the other group is
        /// newer, Compare returns a positive value and this group sorts after it. Against the
        /// check-out folder this returns 1, and any other item falls back to the base comparison.
        /// </summary>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            SEGroup otherGroup = otherItem as SEGroup;
            if (otherGroup != null)
                return Comparer.Default.Compare(otherGroup.RemoteGroup.DateCreate, RemoteGroup.DateCreate);

            SECheckOutDocFolder checkOut = otherItem as SECheckOutDocFolder;
            if (checkOut != null)
                return 1;
        
            return base.CompareTo(otherItem, column);
        }

        /// <summary>
        /// Maps a group type to a localized label key. Any type other than moderated or
        /// confidential gets the normal label.
        /// </summary>
        internal static String TypeString(GroupType grpType)
        {
            String retval = "grp_normal";
            switch (grpType)
            {
                case GroupType.MODERATED: retval = "grp_moderated"; break;
                case GroupType.CONFIDENTIAL: retval = "grp_confidential"; break;
            }
            return LocalizedString.Get(retval);
        }

        /// <summary>
        /// Returns an empty string when the group no longer resolves or when offline. It returns
        /// null after a remoting or other exception, and the latter also shows a message with the
        /// group Id. Otherwise it returns the value of the requested column.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            Object retval = String.Empty;
            if (RemoteGroup == null)
            {
                return retval;
            }
            try
            {
                if (remoteHelper.CanRemoteConnect)
                {
                    switch (column.PropertyIdentifier)
                    {
                        case PropertyId.NAME:
                            retval = RemoteGroup.Name;
                            break;
                        case PropertyId.GROUP_CREATOR:
                            // The creator column stays empty when the author peer cannot be found.
                            IRemotePeer author = PeerService.GetPeerById(RemoteGroup.AuthorId);
                            if (author != null)
                                retval = author.Name;
                            break;
                        case PropertyId.GROUP_CREATE_DATE:
                            retval = RemoteGroup.DateCreate.ToLocalTime();
                            break;
                        case PropertyId.GROUP_DESCRIPTION:
                            retval = RemoteGroup.Description;
                            break;
                        case PropertyId.DATE_CHANGE:
                            // DateTime.MinValue is taken to mean the group was never updated. The
                            // change column then falls back to the creation date, converted to
                            // local time like the other dates.
                            DateTime changedDate = RemoteGroup.DateUpdate;
                            if (changedDate == DateTime.MinValue)
                                retval = RemoteGroup.DateCreate.ToLocalTime();
                            else
                                retval = changedDate.ToLocalTime();
                            break;
                        case PropertyId.GROUP_TYPE:
                            retval = TypeString(RemoteGroup.Type);
                            break;
                        case PropertyId.GROUP_SECURITY_OK:
                            retval = RemoteGroup.Description;
                            break;
                        default:
                            retval = String.Empty;
                            break;
                    }
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                retval = null;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(String.Format("Normal Error : {0}. ID : {1}", ex, Id));
                retval = null;
            }
            return retval;
        }

        /// <summary>
        /// Entry needs all three conditions. Registration must be true, and null counts as not
        /// registered. The local peer must be a member, and the group must have AccessGranted. The
        /// group is reloaded through remoteHelper before RemoteGroup is read, so the access check
        /// reads it after the reload.
        /// </summary>
        public Boolean CanEnter()
        {
            Boolean? reg = GroupService.IsRegistered(Id, PeerService.Local);
            Boolean mem = GroupService.IsMemberOfGroup(PeerService.Local, Id);
            remoteHelper.ReloadGroup(Id);

            IRemoteGroup group = RemoteGroup;
            Boolean grant = group != null && group.AccessGranted;

            return (reg == true && mem == true && grant);
        }

        /// <summary>
        /// Returns an empty list when the group no longer resolves, when GroupInfos is null, or
        /// when the local peer cannot enter or lacks READ. It returns null rather than a list after
        /// any exception.
        /// </summary>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            ArrayList retval = new ArrayList();
            try
            {
                if (RemoteGroup == null)
                {
                    // No longer exists.
                    return retval;
                }
                GroupInfos infos = GroupService.GetGroupInformation(Id, PeerService.Local);
              
                if (infos != null)
                {
                    // We check the status of this group
                    if (infos.CanEnter)
                    {
                        // We need a READ permission to see and navigate
                        if (infos.Permission.hasPerm(Com.EltaNex.Common.CalneDex.Permissions.RightEnum.READ))
                        {
                            // ChildrenType is a flag set, so one call can ask for folders and
                            // documents together.
                            Boolean getFolders = (e.ChildrenType & ShellObjectType.Folder) == ShellObjectType.Folder; 
                            Boolean getDocuments = (e.ChildrenType & ShellObjectType.NonFolder) == ShellObjectType.NonFolder;
                            

                            if (getFolders)
                            {
                                 
                                IList<IRemoteFolder> folders = infos.Folders;
                               
                                if (folders != null)
                                {
                                    foreach(IRemoteFolder folder in folders)
                                    {
                                        if (folder != null)
                                        {
                                            if (!folder.IsDeleted)
                                            {
                                                // Live folders come from remoteHelper's explorer
                                                // objects. Deleted ones are removed from those
                                                // objects and left out of the listing.
                                                SEFolder subFolder = remoteHelper.GetExplorerObject(folder.Id, ItemType.Folder, true) as SEFolder;
                                                retval.Add(subFolder);
                                            }
                                            else
                                            {
                                                remoteHelper.RemoveExplorerObject(folder.Id, ItemType.Folder);
                                            }
                                        }
                                    }
                                }
                                // The recycle bin is keyed by the group's own Id. It is added
                                // after the folders whenever folders are requested, even if the
                                // folder list is null.
                                SERecycleBin recycleBin = remoteHelper.GetExplorerObject(id, ItemType.RecycleBin, true) as SERecycleBin;
                                retval.Add(recycleBin);
                            }

                            if (getDocuments)
                            {
                                IList<IRemoteDocument> docs = infos.Documents;
                                if (docs != null)
                                {
                                    foreach (IRemoteDocument doc in docs)
                                    {
                                        if (doc != null)
                                        {
                                            if (!doc.IsDeleted)
                                            {
                                                SEDocument subDoc = remoteHelper.GetExplorerObject(doc.Id, ItemType.Document, true) as SEDocument;
                                                retval.Add(subDoc);

                                                // The history lookup passes false where the document
                                                // lookup passes true, and the history item is added
                                                // only when the result is non-null.
                                                SEHistory subHistory = remoteHelper.GetExplorerObject(doc.Id, ItemType.History, false) as SEHistory;
                                                if(subHistory != null)
                                                    retval.Add(subHistory);
                                            }
                                            else
                                            {
                                                remoteHelper.RemoveExplorerObject(doc.Id, ItemType.Document);
                                            }
                                        }
                                    }
                                }
                            }
                          }
                    }
                }
            }
            catch(RemotingException)
            {
                retval = null;
            }
            catch (Exception ex)
            {
                retval = null;
                MessageBoxHelper.ShowError(ex.ToString());
            }
            return retval;
        }

        /// <summary>
        /// Keeps the base view unless the local peer cannot enter, in which case a MessageView with
        /// a localized request message replaces it. While offline, or after any exception, the base
        /// view stays; this includes a null GroupInfos.
        /// </summary>
        public override NSEShellView GetCustomView()
        {
            NSEShellView retval = base.GetCustomView();

            try
            {
                if (remoteHelper.CanRemoteConnect)
                {
                    Guid localpeerId = PeerService.Local;
                    GroupInfos infos = GroupService.GetGroupInformation(Id, localpeerId);
                    
                    if (!infos.CanEnter)
                    {
                        retval = new MessageView();
                        (retval as MessageView).Message = LocalizedString.Get("Message.ExplorerRequest");
                    }

                }
            }
            catch (Exception)
            {
                // do nothing
            }
            return retval;
        }

        /// <summary>
        /// Writes an Int32 view-type tag and the group Guid as a string, without checking the
        /// connection first. A write failure is shown rather than thrown.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            try
            {
                writer.Write((Int32)ViewType.GROUP);
                writer.Write(id.ToString());
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(e);
            }
        }

        /// <summary>
        /// Returns an empty string when offline or after any exception.
        /// </summary>
        public override String GetDisplayName()
        {
            String displayName = String.Empty;
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    displayName = RemoteGroup.Name;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    displayName = String.Empty;
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(String.Format("Normal Error : {0}", ex));
                    displayName = String.Empty;
                }
            }
            return displayName;
        }

        public override void OnCommonDialogOKButtonClicked(CommonDialogOKButtonClickedEventArgs e)
        {
            base.OnCommonDialogOKButtonClicked(e);
        }

        /// <summary>
        /// With access granted, the base attributes are replaced, not extended, by the full
        /// browsable folder set. Without access only FOLDER remains. If reading the group throws,
        /// the base result is returned unchanged.
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            NSEItemAttributes att = base.GetAttributes(requested);
            
             try
             {
                if ((RemoteGroup != null) && (RemoteGroup.AccessGranted))
                {
                    att =
                        NSEItemAttributes.CANCOPY |
                        NSEItemAttributes.CANLINK |
                        NSEItemAttributes.HASPROPSHEET |
                        NSEItemAttributes.DROPTARGET |
                        NSEItemAttributes.BROWSABLE |
                        NSEItemAttributes.FOLDER |
                        NSEItemAttributes.HASSUBFOLDER;
                }
                else
                {
                    att = NSEItemAttributes.FOLDER;
                }
            }
            catch (Exception)
            {
                // do nothing
            }
            return att;
        }

        /// <summary>
        /// Returns a single index, 0, because a new int array is zero-filled.
        /// </summary>
        public override int[] GetXPTaskPaneColumnIndices()
        {
            int[] retval = new int[1];

            return retval;
        }

        /// <summary>
        /// The index into the embedded GroupIco resource follows the local peer's state. With a
        /// null registration, revoked gives 0, left gives 1 and neither gives 2. Not registered
        /// gives 3 and registered without access gives 4. After that, moderated gives 5,
        /// confidential 6 and any other type 7.
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    e.IconExtractMode = IconExtractMode.EmbededFile;
                    e.IconFile = "GroupIco";
                   
                    Boolean? registered = GroupService.IsRegistered(Id, PeerService.Local);
                    if (!registered.HasValue)
                    {
                        bool isRevoked = GroupService.IsRevoked(Id, PeerService.Local);
                        bool left = GroupService.AmLeft(Id);

                        if (isRevoked)
                            e.IconIndex = 0;
                        else if (left)
                            e.IconIndex = 1;
                        else
                            e.IconIndex = 2;
                    
                    }
                    else if (!registered.Value)
                        e.IconIndex = 3;
                    else if (!RemoteGroup.AccessGranted)
                        e.IconIndex = 4;
                    else if(RemoteGroup.Type == GroupType.MODERATED)
                        e.IconIndex = 5;
                    else if (RemoteGroup.Type == GroupType.CONFIDENTIAL)
                        e.IconIndex = 6;
                    else
                        e.IconIndex = 7;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    // Do nothing
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex);
                }
            }
        }

        /// <summary>
        /// Follows the same state checks as GetIconFileAndIndex but picks icon files, loaded at 48
        /// and 16 pixels. A null registration yields the delete image when revoked and the question
        /// image otherwise. Not registered also yields the delete image.
        /// </summary>
        public override void GetIcons(GetIconsEventArgs e)
        {
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                     Boolean? registered = GroupService.IsRegistered(Id, PeerService.Local);
                     String iconFileName;
                     if (!registered.HasValue)
                     {
                         bool isRevoked = GroupService.IsRevoked(Id, PeerService.Local);
                         bool left = GroupService.AmLeft(Id);

                         if (isRevoked)
                             iconFileName = "image_Delete_Moderated_Grou.ico";
                         else if (left)
                             iconFileName = "question_XP.ico";
                         else
                             iconFileName = "question_XP.ico";
                     }
                     else
                     {
                         
                         if (!registered.Value)
                             iconFileName = "image_Delete_Moderated_Grou.ico";
                         else if (!RemoteGroup.AccessGranted)
                             iconFileName = "lock.ico";
                         else if (RemoteGroup.Type == GroupType.MODERATED)
                             iconFileName = "moderated_folder.ico";
                         else if (RemoteGroup.Type == GroupType.CONFIDENTIAL)
                             iconFileName = "confidential_folder.ico";
                         else
                             iconFileName = "image_Folder_Normal.ico";
                     }
                     e.HLargeIcon = Utils.LoadIconFromFile(IconHelper.GetIconPath(iconFileName), 48, 48);
                     e.HSmallIcon = Utils.LoadIconFromFile(IconHelper.GetIconPath(iconFileName), 16, 16);
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex);
                }
            }
        }

        /// <summary>
        /// The descriptor starts as a directory named error with all times set to now. It keeps
        /// those values when offline or when reading the group throws. When connected it takes the
        /// group's name, its creation time, and its update time for both access and write time, all
        /// in local time.
        /// </summary>
        public override FileDescriptor GetFileDescriptor()
        {
            FileDescriptor retval = new FileDescriptor();
            retval.Attributes = FileAttributes.Directory;
            retval.FileName = "error";
            retval.CreationTime = DateTime.Now;
            retval.LastAccessTime = retval.CreationTime;
            retval.LastWriteTime = retval.LastAccessTime;
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    retval.Attributes = FileAttributes.Directory;
                    retval.FileName = RemoteGroup.Name;
                    retval.CreationTime = RemoteGroup.DateCreate.ToLocalTime();
                    retval.LastAccessTime = RemoteGroup.DateUpdate.ToLocalTime();
                    retval.LastWriteTime = retval.LastAccessTime;
                }
                catch (RemotingException)
                {
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex);
                }
            }
            return retval;
        }

        /// <summary>
        /// Renaming is always refused.
        /// </summary>
        public override bool OnChangeName(ChangeNameEventArgs e)
        {

            return false;
        }

        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            SEFolderCommonImp.OnExecuteMenuItem(e, this);
        }
    }
}
