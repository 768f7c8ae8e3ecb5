/*
 * Presents a group's content as a virtual folder node. The group's documents and subfolders are
 * reached through a root folder created with the group's own id. Identity, description, deletion
 * state and path come from the wrapped PMGroup. Browsable and the enabled state of the menus come
 * from the local peer's folder permission on that id and from the group's membership state.
 * Context and dynamic menus are built by the same private GetMenus, and ExecuteVerb carries out
 * the offered verbs through PMFolder helpers or the root folder. Both do nothing while the group
 * is not accepted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Client.Commands;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;


namespace ZalreTix.Client.PM
{
    /// <summary>
    /// PMGroupContent is virtual folder's wrapper of <see cref="PMGroup"/> object.
    /// 
    /// PMGroupContent contains document and folder information of CurrentGroup
    /// </summary>
    public class PMGroupContent:PMObject
    {
        /// <summary>
        /// Group being wrapped; Id, GroupId, IsDeleted, Description, Object and FullPath all read
        /// through it.
        /// </summary>
        private readonly PMGroup pmGroup;
        /// <summary>
        /// Set once in the constructor and never replaced, so Folders and Documents always return
        /// this folder's collections.
        /// </summary>
        private readonly PMFolder rootFolder;

        /// <summary>
        /// 根文件夾
        /// </summary>
        public PMFolder RootFolder
        {
            get { return rootFolder; }
        }

        
        /// <summary>
        /// 構造器
        /// </summary>
        /// <param name="group"></param>
        public PMGroupContent(PMGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            pmGroup = group;

            // The root folder is created with the group's id, so the group and its top folder
            // share one id. The permission checks below query that same id.
            rootFolder = PMZalreTix.Root.CreatePMFolder(group.Id, false);
        }

        public PMFoldersCollection Folders
        {
            get
            {
                // Delegates to the root folder, so the content node shows the root's subfolders
                // directly.
                return rootFolder.Folders;
            }
        }

        public PMDocumentsCollection Documents
        {
            get { return rootFolder.Documents; }
        }


        public PMGroup PMGroup
        {
            get { return pmGroup; }
        }


        #region --IPMObject--

        public override Guid ParentId
        {
            get { return Guid.Empty; }
        }

        public override bool Rename(string newName)
        {
            throw new NotImplementedException();
        }

        public override bool IsDeleted
        {
            get
            {
                return pmGroup.IsDeleted;
            }
        }

        public override IEnumerable<string> GetListGroupingTypes()
        {
            // Grouping keys returned for the list view; UseListGrouping is true for this node.
            return new string[] {"parentFolder", "files_node", "file"};
        }

        public override bool UseListGrouping
        {
            get { return true; }
        }



        public override string Description
        {
            get { return pmGroup.Description; }
        }


        public override IXObject Object
        {
            get { return pmGroup.Object; }
        }

        
        public override bool SupportAttribute(SEItemAttribute attribute)
        {
            // Permission is fetched before the switch, even for attributes that never read it.
            // Each call therefore costs a local-peer lookup and a permission query.
            Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
            XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(Id, localPeerId);

            switch (attribute)
            {
                // default browsable value is true
                case SEItemAttribute.Browsable:
                    return Browsable;

                case SEItemAttribute.DropTarget:
                    // A drop needs both Browsable and write permission. A group that is writable
                    // but not browsable refuses drops.
                    if (Browsable)
                        return permission.CanWrite;
                    else
                        return false;


                case SEItemAttribute.CanMove:
                    return permission.CanWrite;


                case SEItemAttribute.SyncTreeViewOnDoubleClick:
                    return true;

                case SEItemAttribute.CanDelete: 
                    // CanDelete is always false on this node, so this case always yields false.
                    return CanDelete;

                case SEItemAttribute.ItemLocked:
                    // Lock state is asked of the group service by group id, on every call.
                    return PMZalreTix.Root.GroupService.IsLocked(GroupId);

                case SEItemAttribute.IsGroupItem:
                    return true;

                // AutoCollapse, CanRename and every attribute not listed above give false.
                case SEItemAttribute.AutoCollapse:
                case SEItemAttribute.CanRename:
                default:
                    return false;
            }
        }


        public override string Name
        {
            get { return LocalizedString.Get("Label.Content"); } // Content
        }


        public override string RealName
        {
            get { return Name; }
        }


        public override void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state)
        {
            // Verbs are ignored silently while the group is not accepted. This matches GetMenus,
            // which then offers no entries.
            if (!PMGroup.IsAccepted(GroupId))
                return;

            switch (verb)
            {
                case PMMenuVerb.ShowCheckOutFiles:
                    OnLoadView(ViewType.FileCheckOut);
                    break;
                case PMMenuVerb.GroupProperties:
                    OnLoadView(ViewType.GroupPanel);
                    break;

                case PMMenuVerb.Paste:
                    PMFolder.Paste(RootFolder);
                    break;

                case PMMenuVerb.AddFiles:
                    // AddFiles acts on the selected node, not on this instance. Exactly one node
                    // is required, and it must be a PMGroupContent; its root folder receives the
                    // files. Any other selection shows an error and stops.
                    if (nodes == null || nodes.Count != 1 || !(nodes[0] is PMGroupContent))
                    {
                        // The exception text is the key Error.OperationNotSupported.
                        PMZalreTix.Root.PromptFactory.ShowError(new Exception("Error.OperationNotSupported"), false);
                        return;
                    }

                    PMFolder.AddFiles(((PMGroupContent)nodes[0]).RootFolder);
                    break;

                case PMMenuVerb.NewFolder:
                    OnLoadView(ViewType.DirectoryCreateView);
                    break;

                case PMMenuVerb.MarkAsRead:
                    PMFolder.MarkAsRead(this);
                    break;

                case PMMenuVerb.ForceFolderSynchronization:
                    PMFolder.ForceFolderSynchronization(nodes);
                    break;

                case PMMenuVerb.NewItem:
                    //new document will be added under rootFolder
                    RootFolder.ExecuteVerb(verb, null, state);
                    break;

                case PMMenuVerb.Refresh:
                    // Refresh combines the populate and selectTreeNode update flags in one call.
                    Update(PMObjectUpdateStyle.populate | PMObjectUpdateStyle.selectTreeNode);
                    break;

                default:
                    // Any verb not handled above throws NotImplementedException. Every verb
                    // GetMenus offers is handled here.
                    throw new NotImplementedException();
            }
        }


        /// <summary>
        /// Get context menus of node
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public override IList<PMMenu> GetContextMenus(IList<IPMObject> objects)
        {
            // Context and dynamic menus are the same list; GetMenus reads only the count of the
            // objects passed in.
            return GetMenus(objects);
        }


        /// <summary>
        /// 获得动态菜单
        /// </summary>
        public override IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            return GetMenus(objects);
        }


        #endregion


        #region --Public Properties--
        public override PMIconInfo IconInfo
        {
            get
            {
                return new PMIconInfo(IconName.GroupContent);
            }
        }


        public override bool CanDelete
        {
            get { return false; }
        }


        public override string InfoTip
        {
            get { return string.Empty; }
        }


        public override Guid Id
        {
            get { return pmGroup.Id; }
        }

        public override bool Browsable
        {
            get
            {
                // Starts false and becomes true only when every check below passes.
                bool browsable = false;
                Guid localPeerId = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(pmGroup.Id, localPeerId);
                // Browsable needs all of the following: read permission, access granted on the
                // group, the local peer's membership, and AmRegistered equal to true. A null
                // AmRegistered counts as not registered.
                if (permission.CanRead)
                {
                    // peer is online and still in group
                    if (pmGroup.Group.AccessGranted &&
                       (PMZalreTix.Root.GroupService.IsMember(localPeerId, Id) && pmGroup.Group.AmRegistered != null && pmGroup.Group.AmRegistered == true))
                    {
                        browsable = true;
                    }
                }

                return browsable;
            }
        }

        public override string ListGroupName
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns full path of PMGroup
        /// </summary>
        public override string FullPath
        {
            get
            {
                return pmGroup.FullPath;
            }
        }


        public override Guid GroupId
        {
            get { return pmGroup.Id; }
        }


        public override bool IsFolder
        {
            get { return true; }
        }
        #endregion

        #region --private method--

        /// <summary>
        /// Builds eight entries in a fixed order. Refresh is always enabled. Group properties, new
        /// folder, add files and new item need write permission; the checked-out files entry needs
        /// read permission.
        /// </summary>
        private IList<PMMenu> GetMenus(ICollection<IPMObject> nodes)
        {
            PMMenusCollection menus = new PMMenusCollection();

            // An unaccepted group gets an empty collection, not null.
            if (!PMGroup.IsAccepted(Id))
                return menus;


            XPermission permission = PMZalreTix.Root.PermissionService.GetFolderPermission(pmGroup.Id,
                PMZalreTix.Root.PeerService.GetLocalPeer().Id);

            PMMenu menu = new PMMenu("folder_refresh", "Menu.Refresh", string.Empty, PMMenuVerb.Refresh)
            {Enabled = true};
            menus.Add(menu);

            menu = new PMMenu("grp_prop", "Menu.Modif.Group", "Menu.Modif.Group", PMMenuVerb.GroupProperties)
                    { Enabled = permission.CanWrite };
            menus.Add(menu);

            menu = new PMMenu("folder_new", "Menu.New.Dir", "Menu.New.Dir", PMMenuVerb.NewFolder)
                    { Enabled = permission.CanWrite };
            menus.Add(menu);

            menu = new PMMenu("folder_add_doc", "Menu.Add.File", "Menu.New.File", PMMenuVerb.AddFiles)
                    { Enabled = permission.CanWrite };
            menus.Add(menu);

            menu = new PMMenu("folder_paste", "Menu.Paste", string.Empty, PMMenuVerb.Paste) { Enabled = false };
            // Paste is enabled only when the clipboard holds a file-drop list; an empty clipboard
            // leaves it disabled. Clipboard access is a WinForms call and needs an STA thread.
            IDataObject ido = Clipboard.GetDataObject();
            if(ido != null)
				menu.Enabled = ido.GetDataPresent(DataFormats.FileDrop);
            
            menus.Add(menu);

            menu = new PMMenu("grp_chk_out_file;folder_chk_out_file", "Menu.ChkOutFiles", "Menu.ChkOutFiles", PMMenuVerb.ShowCheckOutFiles)
                    { Enabled = permission.CanRead };
            menus.Add(menu);


            menu = new PMMenu("folder_new_item", "Menu.NewItem", string.Empty, PMMenuVerb.NewItem)
                    { Enabled = permission.CanWrite && nodes.Count == 1 };
            menus.Add(menu);

            menu = new PMMenu("folder_mark_read", "Menu.MarkAsRead", string.Empty, PMMenuVerb.MarkAsRead)
                    { Enabled = nodes.Count == 1 };
            menus.Add(menu);

            return menus;
        }

        #endregion private method

        /// <summary>
        /// Releases nothing; the wrapped group and the root folder are not disposed here.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
