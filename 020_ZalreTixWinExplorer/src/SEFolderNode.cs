/*
 * Abstract shell-namespace folder that subclasses specialise through RemoteGroup, Id and Type.
 * Menu measuring, drawing and listing, deletion, opening and child deserialization are forwarded
 * to SEFolderCommonImp. Permission, membership and revocation checks go to one SERemoteHelper
 * shared by all nodes and exposed under several service interfaces. Drag and drop runs through an
 * optional DragDropHelper created at construction. The drag, drop, delete, open and deserialize
 * handlers share one error pattern: RemotingException is swallowed silently, ExplorerException
 * shows its message where it is caught, and other exceptions are shown through MessageBoxHelper.
 */
using System;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Runtime.Remoting.Lifetime;
using ZalreTixWinExplorer.Helper;
using ZalreTixWinExplorer.Helper.CommonImp;
using ZalreTixWinExplorer.Helper.Forms;
using ZalreTixWinExplorer.Helper.View;
using GalleNia.EZNamespaceExtensions;
using Com.EltaNex.Common.Localization;
using ZalreTixWinExplorer.Helper.DragDrop;
using ZalreTixWinExplorer.Helper.Cache;
using SEInterfaces.Remotable;

using Com.EltaNex.Common.CalneDex.Permissions;
using System.Runtime.CompilerServices;


namespace ZalreTixWinExplorer
{
    public abstract class SEFolderNode : NSEFolder, SEItemInterface
    {
        /// <summary>
        /// Set once by the static constructor and read by every instance; each of the five service
        /// properties below returns this same object.
        /// </summary>
        protected static SERemoteHelper remoteHelper;

        /// <summary>
        /// Null unless the node was built with dragDrop true; while it is null, every drag and drop
        /// handler does nothing.
        /// </summary>
        private readonly DragDropHelper m_drag_drop_helper = null;

        /// <summary>
        /// True from OnViewInitialized until OnViewDestroyed.
        /// </summary>
        private bool isViewActive = false;

        public abstract IRemoteGroup RemoteGroup
        {
            get;
        }

        public abstract Guid Id
        {
            get;
        }

        public abstract ItemType Type
        {
            get;
        }

        /// <summary>
        /// Common handling runs before the base class here, but after it in OnDrawMenuItem.
        /// </summary>
        public override void OnMeasureMenuItem(NSEMeasureItemEventArgs e)
        {
            SEFolderCommonImp.OnMeasureMenuItem(e);
            base.OnMeasureMenuItem(e);
        }

        public override void GetMenuItems(GetMenuitemsEventArgs e)
        {
            SEFolderCommonImp.GetMenuItems(e, this);
            base.GetMenuItems(e);
        }

        public override void OnDrawMenuItem(NSEDrawItemEventArgs e)
        {
            base.OnDrawMenuItem(e);
            SEFolderCommonImp.OnDrawMenuItem(e);
        }

        /// <summary>
        /// The cache key depends on both Id and Type.
        /// </summary>
        public string Key
        {
            get
            {
                return ObjectCacheManager.CreatesKey(Id, Type);
            }
        }


        /// <summary>
        /// Null when the parent folder is not an SEFolderNode.
        /// </summary>
        public SEFolderNode ParentSEFolder
        {
            get
            {
                return ParentFolder as SEFolderNode;
            }
            set
            {
                ParentFolder = value;
            }
        }

        public bool IsViewActive
        {
            get { return isViewActive; }
        }


        static SEFolderNode()
        {
            remoteHelper = SERemoteHelper.Get();

        }

        /// <summary>
        /// A node counts as valid only while the remote side can be reached, whatever its Id or
        /// Type.
        /// </summary>
        public override bool IsValid()
        {
            return remoteHelper.CanRemoteConnect;
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public virtual string Name { get { return GetDisplayName(); } }

        protected static IRemoteGroupService GroupService
        { get { return remoteHelper; } }

        protected static IRemotePermissionManager PermissionService
        { get { return remoteHelper; } }

        internal static IRemoteDocumentService DocumentService
        { get { return remoteHelper; } }

        internal static IRemotePeerService PeerService
        { get { return remoteHelper; } }

        internal static IRemoteFolderService FolderService
        { get { return remoteHelper; } }
        public SEFolderNode()
            : this(false)
        {
        }

        /// <summary>
        /// The drag-drop helper is created only here, and it receives this node.
        /// </summary>
        public SEFolderNode(bool dragDrop)
        {
            if (dragDrop) m_drag_drop_helper = DragDropHelper.CreateDragDropHelper(this);
        }

        // This method is called when the shell tries to create a new item from the serialized data
        public override NSEItem DeserializeChild(System.IO.BinaryReader reader)
        {

            // A RemotingException yields null silently; any other failure is shown before null is
            // returned.
            try
            {
                return SEFolderCommonImp.DeserializeChild(reader, this);
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
            return null;
        }

        // This method is called to query preferred attributes of the item
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // Ignores requested and returns the same fixed mask on every call.
            return unchecked((NSEItemAttributes)(0xF0000000));
        }

        /// <summary>
        /// Fills e only when the remote side is reachable, the node's Id carries VIEW_RIGHT, a
        /// helper exists and the group grants access; otherwise e is left untouched.
        /// </summary>
        public override void GetDataObject(GetDataObjectEventArgs e)
        {
            try
            {
                if (remoteHelper.CanRemoteConnect)
                {
                    Permission permission = PermissionService.GetPermission(Id);

                    if (permission.hasPerm(RightEnum.VIEW_RIGHT))
                    {
                        if (m_drag_drop_helper != null && RemoteGroup != null && RemoteGroup.AccessGranted) m_drag_drop_helper.GetDataObject(e);
                    }
                }
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
        }

        public override void DragOver(NSEDragEventArgs e)
        {
            try
            {
                // Unlike GetDataObject and DragDrop, hovering checks only the helper and group
                // access, with no permission or membership lookup.
                if (m_drag_drop_helper != null && RemoteGroup != null && RemoteGroup.AccessGranted)
                {
                    m_drag_drop_helper.DragOver(e);
                }
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
        }

        public override void DragEnter(NSEDragEventArgs e)
        {
            try
            {
                if (m_drag_drop_helper != null && RemoteGroup != null && RemoteGroup.AccessGranted)
                {
                    m_drag_drop_helper.DragEnter(e);
                }
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
        }


        /// <summary>
        /// Accepts drops only on Folder, Group, RecycleBin and History nodes that have a helper and
        /// an accessible group. The local peer must belong to the group, and Folder and Group nodes
        /// also need EDIT_RIGHT, while RecycleBin and History skip the rights check. A failed check
        /// throws ExplorerException, whose message is shown, and the drop is not performed.
        /// </summary>
        public override void DragDrop(NSEDragEventArgs e)
        {
            try
            {
                if ((Type == ItemType.Folder ||
                    Type == ItemType.Group ||
                    Type == ItemType.RecycleBin ||
                    Type == ItemType.History)
                    && (m_drag_drop_helper != null && RemoteGroup != null) && RemoteGroup.AccessGranted)
                {
                    // RemoteGroup is cast to IRemoteFSChangable for its Id and Name; a group that
                    // does not implement that interface throws InvalidCastException, which the
                    // generic catch shows.
                    if (!GroupService.IsMemberOfGroup(PeerService.Local, ((IRemoteFSChangable)RemoteGroup).Id))
                    {
                        throw new ExplorerException(String.Format(LocalizedString.Get("Message.NotGroupMember"),
                            ((IRemoteFSChangable)RemoteGroup).Name));
                    }
                    if (Type == ItemType.Folder || Type == ItemType.Group)
                    {
                        Permission permission = PermissionService.GetPermission(Id);
                        bool hasperm = permission.hasPerm(RightEnum.EDIT_RIGHT);

                        // The denial message is looked up with the DROP_EVENT enum name as its
                        // key.
                        if (!hasperm)
                            throw new ExplorerException(LocalizedString.Get(
                                RightsEventCauses.DROP_EVENT.ToString()));
                    }
                    m_drag_drop_helper.DragDrop(e);
                }
            }
            catch (RemotingException)
            {
            }
            catch (ExplorerException ex)
            {
                MessageBoxHelper.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles Group, History, Folder, RecycleBin and RecycleFolder; any other type returns
        /// false without touching the view. For those five types, RefreshView runs in finally, so
        /// the view refreshes after success and after every failure, and any failure returns false.
        /// </summary>
        public override bool OnDelete(ExecuteMenuitemsEventArgs e)
        {
            bool handled = false;
            if (Type == ItemType.Group
                || Type == ItemType.History
                || Type == ItemType.Folder
                || Type == ItemType.RecycleBin
                || Type == ItemType.RecycleFolder
                )
            {
                try
                {
                    handled = SEFolderCommonImp.OnDelete(e, this);
                }
                catch (RemotingException)
                {
                    handled = false;
                }
                catch (ExplorerException ex)
                {
                    handled = false;
                    MessageBoxHelper.ShowError(ex.Message);
                }
                catch (Exception ex)
                {
                    handled = false;
                    MessageBoxHelper.ShowError(ex);
                }
                finally
                {
                    RefreshView();
                }
            }
            return handled;
        }

        /// <summary>
        /// Handles only Group, History and Folder, so RecycleBin is excluded here, unlike in
        /// OnDelete. NotifyUpdated runs after every attempt, and a failure returns false, with a
        /// message unless it is a RemotingException.
        /// </summary>
        public override bool OnOpen(ExecuteMenuitemsEventArgs e)
        {
            bool handled = false;
            if (Type == ItemType.Group
                || Type == ItemType.History
                || Type == ItemType.Folder
                )
            {
                try
                {

                    handled = SEFolderCommonImp.OnOpen(e);
                }
                catch (RemotingException)
                {
                    handled = false;
                }
                catch (Exception ex)
                {
                    handled = false;
                    MessageBoxHelper.ShowError(ex);
                }
                finally
                {
                    NotifyUpdated();
                }
            }
            return handled;
        }

        /// <summary>
        /// Returns null, meaning the default view, when the node may be viewed and is not a revoked
        /// group. Missing VIEW_RIGHT gives a message view naming the node; for a Group the
        /// revocation check runs next, and a revoked group's message view replaces the first one.
        /// Any exception falls back to base.GetCustomView().
        /// </summary>
        public override NSEShellView GetCustomView()
        {
            NSEShellView shellView = null;

            try
            {
                // DrareNor items never get a message view; null lets the default view be
                // used.
                if (Type != ItemType.DrareNor)
                {
                    Permission permission = PermissionService.GetPermission(Id);

                    if (!permission.hasPerm(RightEnum.VIEW_RIGHT))
                    {
                        shellView = new MessageView();
                        ((MessageView)shellView).FolderNode = this;
                        ((MessageView)shellView).Message = LocalizedString.Get(
                                "No.Read_right.on", new object[] { Name });
                    }
                    if (Type == ItemType.Group)
                    {
                        bool isEvicted = GroupService.IsRevoked(Id, PeerService.Local);
                        if (isEvicted)
                        {
                            shellView = new MessageView();
                            ((MessageView)shellView).FolderNode = this;
                            ((MessageView)shellView).Message = LocalizedString.Get("Message.Group.Revoked");
                        }
                    }
                }
            }
            catch
            {
                shellView = base.GetCustomView();
            }
            return shellView;
        }

        public override void OnViewInitialized()
        {
            // The flag is set before the base handler runs, just as OnViewDestroyed clears it
            // before its own base call.
            isViewActive = true;
            base.OnViewInitialized();
        }

        public override void OnViewDestroyed()
        {
            isViewActive = false;
            base.OnViewDestroyed();
        }

    }
}
