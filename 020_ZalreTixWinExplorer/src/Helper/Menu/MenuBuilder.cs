/*
 * Builds shell context-menu entries from the clicked item and the selected children. With no
 * selection it adds background entries for the folder type. With one child it picks entries by
 * that child's ItemType. With several children it chooses multi-select entries from the parent's
 * type and the types of all children. Whether an entry is enabled depends on permissions, group
 * membership and registration, and document checkout state. These are queried through one shared
 * SERemoteHelper, which backs every remote service property. The class is a singleton reached
 * through Get.
 */
using System;
using System.Collections.Generic;
using GalleNia.EZNamespaceExtensions;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using SEInterfaces.UILogic;

namespace ZalreTixWinExplorer.Helper.Menu
{
    public class MenuBuilder
    {
        /// <summary>
        /// Created once when the type initializes; the private constructor prevents other
        /// instances, so every caller shares this builder and its remote helper.
        /// </summary>
        private static readonly MenuBuilder builder = new MenuBuilder();

        /// <summary>
        /// The helper itself is returned as each service interface below, and DocumentLogic reads
        /// its DocumentUILogic.
        /// </summary>
        private readonly SERemoteHelper m_remoteHelper;

        #region RemoteInterface
        private IRemotePermissionManager PermissionService
        {
            get { return m_remoteHelper; }
        }

        private IRemoteDocumentService DocumentService
        {
            get { return m_remoteHelper; }
        }

        private IRemotePeerService PeerService
        {
            get { return m_remoteHelper; }
        }

        private IDocumentLogic DocumentLogic
        {
            get
            {
                return m_remoteHelper.DocumentUILogic;
            }
        }

        private IRemoteGroupService GroupService
        {
            get { return m_remoteHelper; }
        }

        #endregion

        private MenuBuilder()
        {
            m_remoteHelper = SERemoteHelper.Get();
        }
        

        public static MenuBuilder Get()
        {
            return builder; 
        }

        /// <summary>
        /// An empty selection means the click landed on the folder background, so item is that
        /// folder; otherwise item is the parent that holds the selection.
        /// </summary>
        public void AddMenu(GetMenuitemsEventArgs e, SEItemInterface item)
        {
           
                if (e.Children.Length == 0)
                    AddBackGroundMenu(e, item);
                else
                    AddItemMenu(e, item);
            
        }

        /// <summary>
        /// Type-specific entries sit between two separators; types with no branch here, such as
        /// documents, get only the two separators.
        /// </summary>
        private void AddBackGroundMenu(GetMenuitemsEventArgs e, SEItemInterface item)
        {
            e.Menu.AddItem(string.Empty).Separator = true;
            if (item.Type == ItemType.DrareNor)
                AddBackGroundMenuItemRoot(e.Menu);
            else if (item.Type == ItemType.Group)
                AddBackGroundMenuItemGroup(e.Menu, item as SEFolderNode);
            else if (item.Type == ItemType.Folder)
                AddBackGroundMenuItemFolder(e.Menu, item as SEFolderNode);
            else if (item.Type == ItemType.CheckOutFolder)
                AddBackGroundMenuCheckOutFolder(e.Menu);
            else if (item.Type == ItemType.History)
                AddBackGroundMenuHistory(e.Menu);
            else if (item.Type == ItemType.RecycleBin)
                AddItemMenuRecycleBin(e.Menu);

            e.Menu.AddItem(string.Empty).Separator = true;
        }

        /// <summary>
        /// The root background offers only file checkout, and no permission or enable state is
        /// applied.
        /// </summary>
        private static void AddBackGroundMenuItemRoot(ShellMenu parent)
        {
            parent.AddItem(LocalizedString.Get("Menu.ChkOutFiles"), "ChkOutFiles", "Menu.ChkOutFiles");
        }

        /// <summary>
        /// Groups reuse the folder background entries unchanged.
        /// </summary>
        private void AddBackGroundMenuItemGroup(ShellMenu parent, SEFolderNode seNode)
        {
            AddBackGroundMenuItemFolder(parent, seNode);
        }

        /// <summary>
        /// Registration is a nullable bool, so GetValueOrDefault() &amp;&amp; HasValue is true only
        /// for a stored true; null or false disables both entries. For example, a registered member
        /// with write permission still gets new-directory disabled while the connection is broken,
        /// but checkout stays enabled.
        /// </summary>
        private void AddBackGroundMenuItemFolder(ShellMenu parent, SEFolderNode seFolder)
        {
            bool IsMemberOfGroup = GroupService.IsMemberOfGroup(PeerService.Local, seFolder.RemoteGroup.Id);
            bool? registered
                = GroupService.IsRegistered(seFolder.RemoteGroup.Id, PeerService.Local);
            Permission permission = PermissionService.GetPermission(seFolder.Id);
            // Write permission counts only while the group also grants access.
            bool hasWritePerm = permission.hasPerm(RightEnum.Write) && seFolder.RemoteGroup.AccessGranted;

            ShellMenuItem newMenu = parent.AddItem(LocalizedString.Get("Menu.New.Dir"), "addDirectory", "Menu.New.Dir");
            newMenu.OwnerDraw = true;
            newMenu.Enabled = !m_remoteHelper.RemoteConnectionBroken
                && seFolder.RemoteGroup.AccessGranted && hasWritePerm
                && IsMemberOfGroup && registered.GetValueOrDefault() && registered.HasValue;

            ShellMenuItem checkOutMenu = parent.AddItem(LocalizedString.Get("Menu.ChkOutFiles"), "ChkOutFiles", "Menu.ChkOutFiles");
            checkOutMenu.Enabled = IsMemberOfGroup && registered.GetValueOrDefault() && registered.HasValue;

            // The "new" submenu entry also creates an item in this folder, so it is enabled exactly
            // when the new-directory entry is.
            AddMenu(parent, LocalizedString.Get("Menu.New"), "new", "new", newMenu.Enabled,false);
            
        }

        /// <summary>
        /// Only SEItemInterface children get single-selection entries; other NSEItem kinds add
        /// nothing. For a release, item is the parent history folder, passed along so the release
        /// can be compared with its document.
        /// </summary>
        private void AddItemMenu(GetMenuitemsEventArgs e, SEItemInterface item)
        {

            if (e.Children.Length == 1)
            {
                if (e.Children[0] is SEItemInterface)
                {
                    SEItemInterface seTypeItem = (SEItemInterface)e.Children[0];
                    if (seTypeItem.Type == ItemType.DrareNor)
                        AddItemMenuRoot(e.Menu);
                    else if (seTypeItem.Type == ItemType.Group)
                        AddItemMenuGroup(e.Menu, seTypeItem as SEGroup);
                    else if (seTypeItem.Type == ItemType.Folder)
                        AddItemMenuFolder(e.Menu, seTypeItem as SEFolder);
                    else if (seTypeItem.Type == ItemType.Document || seTypeItem.Type == ItemType.DocumentCheckedOut)
                        AddItemMenuDocument(e.Menu, (SEDocument)seTypeItem);
                    else if (seTypeItem.Type == ItemType.History)
                        AddItemMenuHistory(e.Menu);
                    else if (seTypeItem.Type == ItemType.Release)
                        AddItemMenuRelease(e.Menu, item as SEHistory, seTypeItem as SERelease);
                    else if (seTypeItem.Type == ItemType.CheckOutFolder)
                        AddItemMenuCheckOutFolder(e.Menu);
                    else if (seTypeItem.Type == ItemType.RecycleBin)
                        AddItemMenuRecycleBin(e.Menu);
                    else if (seTypeItem.Type == ItemType.RecycleDocument || seTypeItem.Type == ItemType.RecycleFolder)
                        AddItemMenuRecycleItem(e.Menu);

                }
            }
            else if (e.Children.Length > 1)
            {
                // A history parent gets release merge and delete. Group, folder and
                // checkout-folder parents can get document entries, folder delete, or both. A
                // recycle bin or recycle folder gets the undelete and destroy pair.
                if (item is SEHistory)
                    AddMulltiSelectMenuReleases(e.Menu, item, e.Children);
                else if (item.Type == ItemType.Group || item.Type == ItemType.Folder
                    || item.Type == ItemType.CheckOutFolder)
                {
                    // ItemTypeHelper accepts the selection only when every child's type falls
                    // inside the mask, so one folder among documents suppresses these entries.
                    if (ItemTypeHelper.CheckItemType(e.Children,
                        ItemType.Document | ItemType.DocumentCheckedOut))
                        AddMultiSelectMenuDocument(e.Menu, e.Children);
                    // Document folders selected inside a checkout doc folder get no delete entry.
                    if (!(item is SECheckOutDocFolder)
                        && ItemTypeHelper.CheckItemType(e.Children,
                        ItemType.DocumentFolder | ItemType.CheckOutDocFolder))
                        AddMultiSelectMenuDocumentFolder(e.Menu);
                }
                else if (item.Type == ItemType.RecycleBin || item.Type == ItemType.RecycleFolder)
                    AddItemMenuRecycleItem(e.Menu);
            }
        }

        /// <summary>
        /// The document is loaded by the history item's Id, so the history shares its document's
        /// id. Nothing is added when that load returns null. Merge needs write permission, at least
        /// two selected releases and a document not checked out. Delete needs write permission and
        /// at least three releases. With two selected, merge can be enabled while delete is not.
        /// </summary>
        private void AddMulltiSelectMenuReleases(ShellMenu menu, SEItemInterface seHistory, NSEItem[] children)
        {
            if (seHistory != null && children != null)
            {
                Permission permission = PermissionService.GetPermission(seHistory.Id);
                bool hasWritePerm = permission.hasPerm(RightEnum.Write);

                IRemoteDocument doc = DocumentService.LoadDocumentById(seHistory.Id);
                if (doc != null)
                {
                    menu.AddItem(LocalizedString.Get("Menu.Conflict"), "MergeReleases", "Menu.Conflict").Enabled
                        = hasWritePerm && children.Length > 1 && !doc.IsCheckedOut;
                    menu.AddItem(LocalizedString.Get("Menu.Del.File"), "DeleteRelease", "Menu.Del.File").Enabled
                        = hasWritePerm && children.Length > 2;
                }
            }
        }

        /// <summary>
        /// Nothing is added unless the history, menu, release item, its document and its remote
        /// release are all present.
        /// </summary>
        private void AddItemMenuRelease(ShellMenu menu, SEHistory history, SERelease seRelease)
        {
            if (history != null && menu != null && seRelease != null)
            {
                IRemoteDocument doc = history.RemoteDocument;
                IRemoteRelease release = seRelease.RemoteRelease;
                // Bit 0x0020 of Characteristics marks the release as indexed; a null RemoteRelease
                // reads as not indexed and gets no menu below.
                bool isIndexed = release != null && ((int)release.Characteristics & 0x0020) == 0x0020;

                if (doc != null && release != null)
                {
                    Permission permission = PermissionService.GetPermission(doc.Id);
                    bool hasWritePerm = permission.hasPerm(RightEnum.Write);
                    // Validatable means write permission, a complete release, a non-negative
                    // sequence and a document not checked out. The release must also either differ
                    // from the current version or be an unvalidated conflict. For example, with
                    // Version 4, a non-conflicting release at Sequence 4 is not validatable.
                    bool isValidatable = hasWritePerm && release.IsComplete && release.Sequence >= 0
                        && !doc.IsCheckedOut && (release.Sequence != doc.Version || release.IsInConflict && !release.IsValidated);

                    // Group lookup runs even when isValidatable is false, although its result
                    // matters only after the && below passes.
                    IRemoteGroup group = GroupService.GetGroupById(release.GroupId);
                    // Removal also needs a sequence strictly between 0 and the current version,
                    // and a local peer that is either the author or a moderator of a group that
                    // has moderators. With Version 4, Sequences 0 and 4 are never removable, while
                    // 2 can be.
                    bool isRemovable = isValidatable && release.Sequence > 0 && release.Sequence < doc.Version
                        && (release.AuthorId == PeerService.Local 
                            || group.HasModerator && GroupService.IsModerator(release.GroupId, PeerService.Local));

                    // An unvalidated conflicting release may be validatable but is never
                    // removable.
                    if (release.IsInConflict && !release.IsValidated)
                        isRemovable = false;

                    AddMenu(menu, LocalizedString.Get("Menu.ValidRelease"), "Validate release",
                        "Menu.ValidRelease", isValidatable, true);
                    AddMenu(menu, LocalizedString.Get("Menu.Del.File"), "DeleteRelease",
                        "Menu.Del.File", isRemovable, true);
                    menu.AddItem(string.Empty).Separator = true;

                    // The index entry toggles: indexed releases offer removal, the rest offer
                    // adding.
                    if (isIndexed)
                        menu.AddItem(LocalizedString.Get("Search.RemoveFromIndex"), "RemoveFromIndex", string.Empty);
                    else
                        menu.AddItem(LocalizedString.Get("Search.AddToIndex"), "AddToIndex", string.Empty);

                }
            }
        }

        private static void AddItemMenuRoot(ShellMenu menu)
        {
            AddMenu(menu, LocalizedString.Get("Menu.ChkOutFiles"), "ChkOutFiles", "Menu.ChkOutFiles", true,true);
               
        }

        private static void AddBackGroundMenuCheckOutFolder(ShellMenu menu)
        {
            AddItemMenuCheckOutFolder(menu);
        }

        private static void AddItemMenuRecycleItem(ShellMenu menu)
        {
            menu.AddItem(LocalizedString.Get("Menu.Undelete"), "Undelete", string.Empty);
            menu.AddItem(LocalizedString.Get("Button.Delete"), "Destroy", string.Empty);
        }

        private static void AddItemMenuRecycleBin(ShellMenu menu)
        {
            menu.AddItem(LocalizedString.Get("Menu.EmptyBin"), "EmptyBin", string.Empty);
        }

        private static void AddItemMenuCheckOutFolder(ShellMenu menu)
        {
            menu.AddItem(LocalizedString.Get("Label.RemoveFromView"), "RemoveCheckOutFiles", string.Empty);
            menu.AddItem(LocalizedString.Get("Menu.ChkInSelected"), "SynchronizeDocuments", "image.sync2");
        }

        private static void AddBackGroundMenuHistory(ShellMenu menu)
        {
            AddItemMenuHistory(menu);
        }

        private static void AddItemMenuHistory(ShellMenu menu)
        {
            menu.AddItem(LocalizedString.Get("Label.RemoveFromView"), "RemoveFromView", string.Empty);
        }

        /// <summary>
        /// Nothing is added when the node is not an SEGroup. Leave and delete are added disabled
        /// first, and the branches below decide whether to enable them.
        /// </summary>
        private void AddItemMenuGroup(ShellMenu menu, SEFolderNode seNode)
        {
            SEGroup seGroup = seNode as SEGroup;
            if (seGroup != null)
            {
                bool isMemberOfGroup = GroupService.IsMemberOfGroup(PeerService.Local, seNode.RemoteGroup.Id);
                bool? isRegistered = GroupService.IsRegistered(seNode.RemoteGroup.Id, PeerService.Local);
                // True when the group type is anything other than MulticastOnly.
                bool isMulticastGroup = seGroup.RemoteGroup.Type != GroupType.MulticastOnly;
                bool isModerator = GroupService.IsModerator(seGroup.Id, PeerService.Local);

                ShellMenuItem leaveMenu = menu.AddItem(LocalizedString.Get("Menu.LeaveGrp"), "leaveGroup", "Menu.LeaveGrp");
                leaveMenu.OwnerDraw = true;
                leaveMenu.Enabled = false;

                ShellMenuItem delMenu = menu.AddItem(LocalizedString.Get("Button.Delete"), "deleteGroup", "Menu.Del.Group");
                delMenu.OwnerDraw = true;
                delMenu.Enabled = false;

                // Checkout needs access granted, membership and a stored registration of true.
                AddMenu(menu, LocalizedString.Get("Menu.ChkOutFiles"), "ChkOutFiles", "Menu.ChkOutFiles",
                    seNode.RemoteGroup.AccessGranted && isMemberOfGroup && isRegistered.GetValueOrDefault() && isRegistered.HasValue, true);

                // Taken when registration is null or false. Delete is then enabled for non-members
                // or for an explicit false; a member whose registration is null gets it disabled.
                if (!isRegistered.GetValueOrDefault() || !isRegistered.HasValue)
                {
                    delMenu.Enabled = !isMemberOfGroup || (!isRegistered.GetValueOrDefault() && isRegistered.HasValue);
                }
                else
                {
                    // Without access, delete depends only on being a non-member. With access,
                    // revoked or non-member peers, and non-moderators of a group whose type is not
                    // MulticastOnly, may delete only as non-members; others may delete only as the
                    // single remaining peer. For example, a moderator member of a group that is
                    // not MulticastOnly with 3 peers gets both leave and delete disabled. A
                    // non-moderator member in the same group gets leave enabled.
                    if (seGroup.RemoteGroup.AccessGranted)
                    {
                        bool isRevoked = GroupService.IsRevoked(seGroup.Id, PeerService.Local);
                        IList<IRemotePeer> remotePeers = GroupService.GetPeers(seGroup.Id);

                        if (isRevoked || !isMemberOfGroup || (isMulticastGroup && !isModerator))
                        {
                            delMenu.Enabled = !isMemberOfGroup;
                        }
                        else
                        {
                            delMenu.Enabled = remotePeers.Count == 1;
                        }

                        // Leave requires membership, either a MulticastOnly group or a
                        // non-moderator, and at least one other peer.
                        leaveMenu.Enabled = isMemberOfGroup && ((seGroup.RemoteGroup.Type == GroupType.MulticastOnly) || (!isModerator)) && (remotePeers.Count > 1);
                    }
                    else
                        delMenu.Enabled = !isMemberOfGroup;
                }
               
            }

        }


        /// <summary>
        /// Adds the entry and applies both the caller's enable flag and the owner-draw flag.
        /// </summary>
        private static void AddMenu(ShellMenu menu, string caption, string verb, string helpString, bool enable, bool ownerDraw)
        {
            ShellMenuItem menuItem = menu.AddItem(caption, verb, helpString);
            menuItem.Enabled = enable;
            menuItem.OwnerDraw = ownerDraw;
        }
        /// <summary>
        /// The three permissions are fetched once and reused. Checkout entries depend on conflict
        /// first, then checkout state, and the remaining entries follow in a fixed order.
        /// </summary>
        private void AddItemMenuDocument(ShellMenu menu, SEDocument seDocument)
        {
            Permission permission = PermissionService.GetPermission(seDocument.Id);
            bool hasWritePerm = permission.hasPerm(RightEnum.Write);
            bool hasDelPerm = permission.hasPerm(RightEnum.Delete);
            bool hasReadPerm = permission.hasPerm(RightEnum.Read);

            AddMenu(menu, LocalizedString.Get("Menu.Modif.File"), "DocProperties", "Menu.Modif.File",
                hasReadPerm, true);

            // In conflict, merge is offered; check-in and undo are added only if the checkout is
            // local or forced.
            if (seDocument.RemoteDocument.IsInConflict)
            {
                AddMenu(menu, LocalizedString.Get("Menu.Conflict"), "MergeConflictReleases", "Menu.Conflict", hasWritePerm, true);
                if (seDocument.RemoteDocument.IsLocalCheckOut || seDocument.RemoteDocument.IsCheckOutForced)
                {
                    AddMenu(menu, LocalizedString.Get("Button.CheckinSelected"), "SynchronizeDocuments", "image.sync2", true, true);
                    AddMenu(menu, LocalizedString.Get("Menu.UndoChkOut"), "UndoCheckOut",
                        "Menu.UndoChkOut", hasWritePerm, true);
                }
            }
            else if (seDocument.RemoteDocument.IsCheckedOut)
            {
                // A complete document checked out by someone else gets a force-checkout entry. A
                // complete local or forced checkout gets undo and check-in. An incomplete document
                // gets neither.
                if (seDocument.RemoteDocument.IsComplete
                    && !seDocument.RemoteDocument.IsCheckOutForced
                    && !seDocument.RemoteDocument.IsLocalCheckOut)
                {
                    AddMenu(menu, LocalizedString.Get("Menu.ForceChkOut"), "openForModification", "Menu.ChkOutFiles",
                        hasWritePerm && hasReadPerm, true);
                }
                if (seDocument.RemoteDocument.IsComplete
                    && (seDocument.RemoteDocument.IsCheckOutForced
                    || seDocument.RemoteDocument.IsLocalCheckOut))
                {
                    AddMenu(menu, LocalizedString.Get("Menu.UndoChkOut"), "UndoCheckOut",
                        "Menu.UndoChkOut", hasWritePerm, true);
                    AddMenu(menu, LocalizedString.Get("Button.CheckinSelected"), "SynchronizeDocuments", "image.sync2", true, true);
                }
            }
            else
            {
                // A document that is not checked out is offered checkout only when complete.
                if (seDocument.RemoteDocument.IsComplete)
                    AddMenu(menu, LocalizedString.Get("Menu.ForceChkOut"), "openForModification", "Menu.ChkOut",
                        hasWritePerm && hasReadPerm, true);
            }

            AddMenu(menu, LocalizedString.Get("Menu.ReadOnly"), "OpenReadOnly", "Menu.ReadOnly",
                hasReadPerm, true);

            menu.AddItem(LocalizedString.Get("Menu.OpenWith"), "openWith", string.Empty).Enabled = hasReadPerm;

            // History and delete are left out when the document is shown under a checkout doc
            // folder.
            if (!(seDocument.ParentSEFolder is SECheckOutDocFolder))
            {
                AddMenu(menu, LocalizedString.Get("Menu.FileHistory"), "history", "Menu.FileHistory",
                    hasReadPerm, true);
                AddMenu(menu, LocalizedString.Get("Menu.Del.File"), "deleteDocument", "Menu.Del.File",
                    hasDelPerm, true);
            }
            // Print needs read permission and DocumentLogic.CanPrint for this document.
            AddMenu(menu, LocalizedString.Get("Menu.Print"), "print", "Menu.Print", hasReadPerm && DocumentLogic.CanPrint(seDocument.Id), true);

            // Forced synchronization is always enabled, whatever the permissions.
            AddMenu(menu, LocalizedString.Get("Menu.ForceSynchro.File"), "ForceSynchro", "image.sync2",true, true);

            menu.AddItem(string.Empty).Separator = true;
            if (seDocument.IsIndexed)
                menu.AddItem(LocalizedString.Get("Search.RemoveFromIndex"), "RemoveFromIndex", string.Empty);
            else
                menu.AddItem(LocalizedString.Get("Search.AddToIndex"), "AddToIndex", string.Empty);
        }

        private static void AddMultiSelectMenuDocumentFolder(ShellMenu menu)
        {
            menu.AddItem(LocalizedString.Get("Button.Delete"), "deleteDocument", "Menu.Del.Dir");
        }

        /// <summary>
        /// Each flag starts true and can only be cleared while the loop visits each SEDocument;
        /// children of other types leave all flags unchanged. An entry appears only if its flag
        /// survives for every document.
        /// </summary>
        private void AddMultiSelectMenuDocument(ShellMenu menu, IEnumerable<NSEItem> children)
        {
            bool canFChkOut = true;
            bool canUndoChkOut = true;
            bool canChkOut = true;
            bool canDownload = true;
            bool readPerm = true;

            foreach (NSEItem item in children)
            {
                SEDocument seDoc = item as SEDocument;
                if (seDoc != null)
                {
                    Permission permission = PermissionService.GetPermission(seDoc.Id);
                    readPerm = readPerm && permission.hasPerm(RightEnum.Write);
                    canDownload = canDownload && permission.hasPerm(RightEnum.Read);

                    // A conflicting document keeps checkout possible; check-in and undo survive
                    // only for a local or forced checkout.
                    if (seDoc.RemoteDocument.IsInConflict)
                    {
                        canChkOut = canChkOut;
                        if (seDoc.RemoteDocument.IsLocalCheckOut || seDoc.RemoteDocument.IsCheckOutForced)
                        {
                            canUndoChkOut = canUndoChkOut;
                            canFChkOut = canFChkOut;
                        }
                        else
                            canFChkOut = canUndoChkOut = false;
                    }
                    else if (seDoc.RemoteDocument.IsCheckedOut)
                    {
                        // A complete document checked out elsewhere keeps checkout; any other
                        // checked-out state clears it.
                        if (seDoc.RemoteDocument.IsComplete
                            && !seDoc.RemoteDocument.IsCheckOutForced
                            && !seDoc.RemoteDocument.IsLocalCheckOut)
                        {
                            canChkOut = canChkOut;

                        }
                        else
                            canChkOut = false;
                        // Check-in and undo survive only for a complete local or forced checkout,
                        // so these two flags always stay equal.
                        if (seDoc.RemoteDocument.IsComplete
                            && (seDoc.RemoteDocument.IsCheckOutForced
                            || seDoc.RemoteDocument.IsLocalCheckOut))
                        {
                            canFChkOut = canFChkOut;
                            canUndoChkOut = canUndoChkOut;
                        }
                        else
                            canFChkOut = canUndoChkOut = false;
                    }
                    else
                    {
                        // A document that is not checked out clears check-in and undo, and keeps
                        // checkout only when complete.
                        canFChkOut = canUndoChkOut = false;
                        if (seDoc.RemoteDocument.IsComplete)
                            canChkOut = canChkOut;
                        else
                            canChkOut = false;
                    }
                }
            }
            // Full checkout needs every document to grant Write (gathered in readPerm) and Read.
            // With Read alone, open read-only is offered instead. For example, two complete
            // documents where one lacks Write give only the read-only entry.
            if (canChkOut)
            {
                if(readPerm && canDownload)
                    menu.AddItem(LocalizedString.Get("Menu.ForceChkOut"), "openForModification", "Menu.ChkOut");
                else if(canDownload)
                    menu.AddItem(LocalizedString.Get("Menu.ReadOnly"), "OpenReadOnly", "Menu.ReadOnly");
            }
            if (canFChkOut)
                menu.AddItem(LocalizedString.Get("Button.CheckinSelected"), "SynchronizeDocuments", "image.sync2");
            if (canUndoChkOut)
                menu.AddItem(LocalizedString.Get("Menu.UndoChkOut"), "UndoCheckOut", "Menu.UndoChkOut");
            
        }

        /// <summary>
        /// Modify needs a live connection, granted access and write permission, and is not
        /// owner-drawn. Delete needs granted access and delete permission, with no connection
        /// check.
        /// </summary>
        private void AddItemMenuFolder(ShellMenu menu, SEFolderNode seFolder)
        {
            Permission permission = PermissionService.GetPermission(seFolder.Id);

            bool hasWritePerm = permission.hasPerm(RightEnum.Write);
            bool hasDelPerm = permission.hasPerm(RightEnum.Delete);

            AddMenu(menu, LocalizedString.Get("Button.Modify"), "modifyDirectory", string.Empty, 
                !m_remoteHelper.RemoteConnectionBroken && seFolder.RemoteGroup.AccessGranted && hasWritePerm, false);
            AddMenu(menu, LocalizedString.Get("Button.Delete"), "deleteDocument", "Menu.Del.Dir",
                seFolder.RemoteGroup.AccessGranted && hasDelPerm, true);
        }
    }
}
