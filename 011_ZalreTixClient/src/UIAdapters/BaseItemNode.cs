/*
 * Adapts a presentation-model object, exposed through the abstract PMObject property, to the
 * item-node interface used by the tree and list views. Nearly every member forwards to PMObject
 * and falls back to a fixed default when it is null, while Id and Browsable throw instead. Icons
 * flow from PMObject.IconInfo through GetIcon, which maps an icon name to an IconArg, into
 * GetIconAndOverLay and then PanelImage or SearchImage, which produce the bitmap. Context menus,
 * verbs and drops are likewise turned from nodes into PMObjects and handed back to the model, with
 * menus disabled when the item reports a lock.
 */
#region using

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using ZalreTix.Client;
using ZalreTix.Client.PM;

#endregion // using

namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// Represents an Item du Modèle de Présentation 
    /// All implementors must be presentation aware
    /// </summary>
    public abstract class BaseItemNode : ISEItemNode, IDisposable, IUpdatable
    {
        /// <summary>
        /// Does nothing here; any event subscription comes from an overriding class.
        /// </summary>
        public virtual void RegisterEvents()
        {
        }

        #region Icons (PanelImage, ListImage, SearchImage, IconAndOverlay, public GetPanelImage, GetSearchImage)

        /// <summary>
        /// Starts from two default IconArg objects, whose argument is the "image.Error" bitmap, and
        /// lets GetIconAndOverLay overwrite them. A node with no PMObject or no IconInfo therefore
        /// still draws the error bitmap. Only a mapping whose argument is an empty string, such as
        /// IconName.None, makes this return null.
        /// </summary>
        public Image GetPanelImage
        {
            get
            {
                IconArg icon = new IconArg(), overlayIcon = new IconArg();
                GetIconAndOverLay(icon, overlayIcon);
                if (!string.IsNullOrEmpty(icon.Argument.ToString()))
                    return PanelImage(icon);
                return null;
            }
        }

        public Image GetSearchImage
        {
            get
            {
                // An image is offered for search results only when the model object has a
                // non-empty info tip; otherwise the result is null whatever the icon.
                if (!string.IsNullOrEmpty(PMObject.InfoTip))
                {
                    IconArg icon = new IconArg(), overlayIcon = new IconArg();
                    GetIconAndOverLay(icon, overlayIcon);
                    if (!string.IsNullOrEmpty(icon.Argument.ToString()))
                    {
                        return SearchImage(icon);
                    }
                } 
                return null;
            }
        }

        /// <summary>
        /// Search results reuse the panel image unless a subclass supplies a different one.
        /// </summary>
        protected virtual Image SearchImage(IconArg ic)
        {
            return PanelImage(ic);
        }

        /// <summary>
        /// Turns an IconArg into a bitmap according to its type. Embedded bitmaps and icons are
        /// looked up by using the argument as a resource name. For Extension, the extension is
        /// taken from this node's Name rather than from the argument, and the large shell icon for
        /// that extension is used. IconFile arguments and any other type fall through to null.
        /// </summary>
        protected virtual Image PanelImage(IconArg ic)
        {
            if (ic.IconType == SEIconType.EmbededBitmap)
            {
                return ImageHelper.GetBitmap(ic.Argument.ToString());
            }
            else if (ic.IconType == SEIconType.EmbededIcon)
            {
                return ImageHelper.GetIcon(ic.Argument.ToString()).ToBitmap();
            }
            else if (ic.IconType == SEIconType.Extension)
            {
                string ext = Path.GetExtension(Name);
                Icon ico = ImageHelper.GetIconOfFileExt(ext, ImageHelper.IconSize.Large);
                return ico.ToBitmap();
            }

            return null;
        }

        #endregion // Icons (PanelImage, ListImage, SearchImage, IconAndOverlay, public GetPanelImage, GetSearchImage)

        #region ContextMenus stuff (ContextMenus, CheckForLock, Convert<ISEItemNode, IPMObject>)

        /// <summary>
        /// Hashes on Id alone, which agrees with Equals because two equal nodes always share an Id.
        /// Both calls throw when PMObject is null and Id is not overridden.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            BaseItemNode baseObj = obj as BaseItemNode;
            if(baseObj == null) return false;
            // Equality needs the same Id and the exact same runtime type. Two different node
            // classes that wrap the same model object therefore stay distinct, and a subclass
            // instance is never equal to a base-class instance.
            bool b = Id == baseObj.Id
                && GetType() == baseObj.GetType();
            return b;
        }

        /// <summary>
        /// Maps the selected nodes to their model objects and asks this node's model object for the
        /// menus that apply to that selection. It then disables every menu if this item is locked.
        /// Returns null when there is no model object.
        /// </summary>
        public virtual IList<PMMenu> GetContextMenus(IList<ISEItemNode> nodes)
        {
            if (PMObject != null)
            {
                IList<IPMObject> pmObjects = Convert(nodes);
                IList<PMMenu> menus = PMObject.GetContextMenus(pmObjects);
                CheckForLock(menus);
                return menus; 
            }
            return null;
        }

        public virtual IList<PMMenu> GetBackGroundMenus()
        {
            // Builds the menus for a selection that holds only this node. When PMObject is null
            // the list is null, but CheckForLock never iterates it then, because SupportAttribute
            // returns false without a model object.
            var menus = GetContextMenus(new ISEItemNode[]{this});
            CheckForLock(menus);
            return menus;
        }

        /// <summary>
        /// Check if the inner data Item is Locked, setting the Enabled property of the 
        /// menuItems to <code>false</code>
        /// </summary>
        private void CheckForLock(IEnumerable<PMMenu> menus)
        {
            // Menus are disabled rather than removed, so a locked item still lists its commands.
            if (SupportAttribute(SEItemAttribute.ItemLocked))
            {
                foreach (PMMenu menu in menus)
                {
                    menu.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Casts a list of ISEItemNodes to IPMObject.
        /// </summary>
        /// <param name="nodes">The original ISEItemNode List</param>
        /// <returns>A List of IPMObjects</returns>
        protected static IList<IPMObject> Convert(IList<ISEItemNode> nodes)
        {
            // Keeps order and count: each node maps to its PMObject at the same index, and a node
            // without one contributes a null entry.
            return nodes.Select(node => node.PMObject).ToList();
        }

        #endregion // ContextMenus stuff (ContextMenus, CheckForLock, Convert<ISEItemNode, IPMObject>)

        #region Data stuff (ColumnValue, ColumnProperty, ToolTip, BackGround, Icons, ...)

        protected static IconArg GetIcon(IconName iconName, BaseItemNode itemNode)
        {
            // The initializer starts from the IconArg defaults, so any name not listed below keeps
            // the "image.Error" argument as an embedded bitmap. Each listed case sets a resource
            // name, switches to EmbededIcon, or points to a relative .ico path with IconFile.
            IconArg icon = new IconArg{IconType = SEIconType.EmbededBitmap};
            switch (iconName)
            {
                // Question and both acceptance states share the pending-acceptance image.
                case IconName.Question:
                    icon.Argument = "image.UserAcceptationPending";
                    break;
                case IconName.UserNormal:
                    icon.Argument = "image.User.Normal";
                    break;
                case IconName.UserNormalOffline:
                    icon.Argument = "image.User.Normal.Offline";
                    break;
                case IconName.UserAcceptionRequest:
                    icon.Argument = "image.UserAcceptationPending";
                    break;
                case IconName.UserAcceptionPending:
                    icon.Argument = "image.UserAcceptationPending";
                    break;
                // Both refusal variants share one image.
                case IconName.UserRefuseRemote:
                case IconName.UserRefuse:
                    icon.Argument = "image.User.RefuseList";
                    break;
                case IconName.Profile:
                    icon.Argument = "image.Profile";
                    break;
                case IconName.UserDelegate:
                    icon.Argument = "image.User.Delegate";
                    break;
                case IconName.UserDelegateOffline:
                    icon.Argument = "image.User.Delegate.Offline";
                    break;
                case IconName.UserModerator:
                    icon.Argument = "image.User.Moderator";
                    break;
                case IconName.UserModeratorOffline:
                    icon.Argument = "image.User.Moderator.Offline";
                    break;
                case IconName.BulletDelete:
                    icon.Argument = "bullet_delete";
                    icon.IconType = SEIconType.EmbededIcon;
                    break;
                case IconName.InfoUser:
                    icon.Argument = "info_user";
                    icon.IconType = SEIconType.EmbededIcon;
                    break;
                case IconName.ModeratorRefused:
                    icon.Argument = "image.ModeratorRefusedGroup";
                    break;
                case IconName.UserDelegateRefused:
                    icon.Argument = "image.DelegatedRefusedGroup";
                    break;
                case IconName.UserRefused:
                    icon.Argument = "image.User.Refuse";
                    break;
                case IconName.Lock:
                    icon.Argument = "image.Lock";
                    break;
                case IconName.GroupNormal:
                    icon.Argument = "image.Group.Normal2";
                    break;
                case IconName.GroupModerated:
                    icon.Argument = "image.Group.Moderated2";
                    break;
                case IconName.GroupConfidential:
                    icon.Argument = "image.Group.Confidential2";
                    break;
                case IconName.GroupDeleted:
                    icon.Argument = "image.delete.group";
                    break;
                case IconName.GroupConfidentialDeleted:
                    icon.Argument = "image.Group.Confidential2.Deleted";
                    break;
                case IconName.GroupModerateDeleted:
                    icon.Argument = "image.Group.Moderated2.Deleted";
                    break;
                case IconName.GroupNormalDeleted:
                    icon.Argument = "image.Group.Normal2.Deleted";
                    break;
                case IconName.GroupContent:
                    icon.Argument = "image.Box4";
                    break;
                case IconName.Groups:
                    icon.Argument = "image.Groups";
                    break;
                case IconName.Folder:
                    icon.Argument = "image.Folder.Normal";
                    break;
                case IconName.BackFolder:
                    icon.Argument = "image.Folder.Back";
                    break;
                case IconName.RecycleBin:
                    icon.Argument = "image.Trash";
                    break;
                case IconName.File:
                    icon.IconType = SEIconType.Extension;
                    // File icons use the extension of the item's own name column; for example, a
                    // value of "report.pdf" gives ".pdf" with type Extension.
                    icon.Argument = Path.GetExtension(itemNode.GetColmunValue(SEColumnType.Column_Name).ToString());
                    break;
                case IconName.MergedInConflict:
                    // From here on the argument is a relative file path with type IconFile, and
                    // the base PanelImage has no branch for that type.
                    icon.Argument = "Helper\\Icon\\sum_conflict.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.ReleaseMerged:
                    icon.Argument = "Helper\\Icon\\icon.FileSum.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.ReleaseQuarantine:
                    icon.Argument = "Helper\\Icon\\icon.ReleaseQuarantine.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.FileSyncAndDeleted:
                    icon.Argument = "Helper\\Icon\\icon.sync_deleted.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.FileDeleted:
                    icon.Argument = "Helper\\Icon\\bullet_delete.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.FileSync:
                    icon.Argument = "Helper\\Icon\\synchro.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.ConflictCheckOut:
                    icon.Argument = "Helper\\Icon\\conflict_open.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.ConflictComming:
                    icon.Argument = "Helper\\Icon\\coming_conflict.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.FileCheckout:
                    icon.Argument = "Helper\\Icon\\pencil.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.FileInConflict:
                    icon.Argument = "Helper\\Icon\\conflict.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.ConflictValidated:
                    icon.Argument = "Helper\\Icon\\validatedconflict.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.ReleaseValidated:
                    icon.Argument = "Helper\\Icon\\tick.ico";
                    icon.IconType = SEIconType.IconFile;
                    break;
                case IconName.None:
                    // The empty argument is what makes GetPanelImage and GetSearchImage return
                    // null.
                    icon.Argument = String.Empty;
                    break;
            }
            return icon;
        }

        public virtual Color ForeColor
        {
            get
            {
                // Style properties forward to the model object; without one, text is black,
                // regular and not restyleable.
                if (PMObject == null) return Color.Black;
                return PMObject.ForeColor;
            }
        }

        public virtual bool FontStyleIsChangeable
        {
            get
            {
                if (PMObject == null) return false;
                return PMObject.FontStyleIsChangeable;
            }
        }

        public virtual FontStyle FontStyle
        {
            get
            {
                if (PMObject == null) return FontStyle.Regular;
                return PMObject.FontStyle;
            }
        }

        public string Name
        {
            // Name and Description read through GetColmunValue. They are therefore empty strings
            // when there is no model object, and they follow any subclass override of that method.
            get { return GetColmunValue(SEColumnType.Column_Name).ToString(); }
        }

        public string Description
        {
            get { return GetColmunValue(SEColumnType.Column_Description).ToString(); }
        }

        /// <summary>
        /// Gets a value indicating whether using group by is useful or not for list view.
        /// </summary>
        public virtual bool UseListGrouping
        {
            get
            {
                // Grouping defaults to on when there is no model object, while ListGroupName
                // defaults to an empty string.
                if (PMObject != null) return PMObject.UseListGrouping;
                return true;
            }
        }

        /// <summary>
        /// Returns the group this object belongs to for the 'group by' function
        /// of the list and/or tree views
        /// </summary>
        public virtual string ListGroupName
        {
            get
            {
                if (PMObject == null) return string.Empty;
                return PMObject.ListGroupName;
            }
        }

        #endregion // Data stuff (ColumnValue, ColumnProperty, ToolTip, BackGround, Icons, ...)

        #region Implementation of ISEItemNode

        public virtual bool Rename(string newName)
        {
            // Returns false, so renaming is unsupported unless a subclass overrides this.
            return false;
        }
        #endregion Implementation of ISEItemNode

        #region UI (BackColor, GetViewProperties, RootColumn, Properties)

        /// <summary>
        /// The Colums to display
        /// </summary>
        public virtual IList<SEColumnType> Columns
        {
            get
            {
                // A new one-element array is returned on each call, holding only the name column.
                return new[]
                           {
                               SEColumnType.Column_Name
                           };
            }
        }

        /// <summary>
        /// The PMObject's info tip, or an empty string when there is no PMObject.
        /// </summary>
        public virtual string ToolTipText
        {
            get
            {
                if(PMObject != null) return PMObject.InfoTip;
                return string.Empty;
            }
        }
        #endregion UI (BackColor, GetViewProperties, RootColumn, Properties)

        #region IPMObject properties implementation

        public string Key
        {
            get
            {
                if (PMObject != null) return PMObject.Key;
                // The fallback combines the runtime type name, an underscore and Id. The base Id
                // throws without a model object, so this branch yields a value only where a
                // subclass overrides Id.
                return GetType() + "_" + Id;
            }
        }
        public virtual bool Browsable
        {
            get
            {
                if (PMObject != null) return PMObject.Browsable;
                // Browsable and Id throw NotImplementedException when PMObject is null instead of
                // returning a default, unlike the other forwarding members.
                throw new NotImplementedException("Browsable");
            }
        }

        public virtual Guid Id
        {
            get
            {
                if (PMObject != null) return PMObject.Id;
                throw new NotImplementedException("Id");
            }
        }

        public virtual bool IsFolder
        {
            get { return false; }
        }
        #endregion IPMObject properties implementation

        #region IPMObject methods implementation

        /// <summary>
        /// runs an IPMObject verb
        /// </summary>
        /// <param name="verb"></param>
        /// <param name="nodes"></param>
        /// <param name="state">just a context object just in case</param>
        public virtual void ExecuteVerb(PMMenuVerb verb, IList<ISEItemNode> nodes, object state)
        {
            if (PMObject != null)
            {
                // Each node is reduced to its model object, and the whole selection is handed to
                // this node's model object, which runs the verb. With no model object nothing
                // happens and no error is raised.
                var pmObjects = nodes.Select(node => node.PMObject).ToList();
                PMObject.ExecuteVerb(verb, pmObjects, state);
            }
        }

        public virtual bool SupportAttribute(SEItemAttribute attribute)
        {
            // Without a model object no attribute is supported, which also keeps CheckForLock from
            // disabling menus.
            if (PMObject != null) return PMObject.SupportAttribute(attribute);
            return false;
        }
        #endregion IPMObject methods implementation

        #region Events Management
        /// <summary>
        /// Gives properties to visualise the item in a specific view; none by default
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public virtual SEViewProperty GetViewProperties(ViewType viewName)
        {
            return null;
        }

        public virtual IList<ISEItemNode> GetTreeChildren(bool force)
        {
            // Returns a new empty list each call, and the force flag is not used here.
            return new List<ISEItemNode>();
        }

        public virtual IList<ISEItemNode> GetListChildren(bool force)
        {
            return new List<ISEItemNode>();
        }

        /// <summary>
        /// Method to delegate the actions
        /// </summary>
        public virtual void Delete(IList<ISEItemNode> nodes, object state)
        {
            // Deletion is not handled here; it is sent to the model object as the Delete verb with
            // the same selection and state.
            ExecuteVerb(PMMenuVerb.Delete, nodes, state);
        }

        public virtual void Open(IList<ISEItemNode> nodes, object state)
        {
        }

        public virtual void DragOver(SEDragEventArgs args)
        {
            
        }

        public virtual void DragDrop(SEDragEventArgs e)
        {
            try
            {
                // FromExternal separates the two sources. Files dragged from outside arrive as
                // FileDrop path arrays. Items dragged within the application arrive as a
                // List<IPMObject> stored under that type's full name. Missing or empty data is
                // ignored.
                if (e.FromExternal)   //isExternal data
                {
                    if (e.DragArgs.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        var paths = e.DragArgs.Data.GetData(DataFormats.FileDrop) as string[];
                        if (paths != null && paths.Length > 0)
                        {
                            ExternalDrop(paths);
                            // The clipboard is cleared only after a non-empty set of paths has
                            // been handed to ExternalDrop.
                            Clipboard.Clear();
                        }
                    }
                }
                else   //from item
                {
                    if (e.DragArgs.Data.GetDataPresent(typeof(List<IPMObject>).FullName))
                    {
                        var items =
                            e.DragArgs.Data.GetData(typeof(List<IPMObject>).FullName) as List<IPMObject>;
                        if (items != null && items.Count > 0)
                        {
                            InternalDrop(items);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either drop handler ends here and is shown as an error rather
                // than thrown back to the drag-and-drop caller.
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        /// <summary>
        /// The base node accepts drops but does nothing with them until a subclass overrides these.
        /// </summary>
        protected virtual void InternalDrop(IList<IPMObject> children)
        {
        }

        protected virtual void ExternalDrop(string[] paths)
        {
            
        }

        public virtual void DragEnter(SEDragEventArgs args)
        {
        }

        public virtual IEnumerable<string> GetListGroupingTypes()
        {
            // Returns null, not an empty sequence, when there is no model object.
            if (PMObject == null) return null;
            return PMObject.GetListGroupingTypes();
        }
        #endregion // Events Management

        #region ISEItemNode

        public virtual object GetColmunValue(SEColumnType columnType)
        {
            // Only name and description come from the model object. Every other column, and every
            // column when there is no model object, reads as an empty string.
            if (PMObject != null)
            {
                switch (columnType)
                {
                    case SEColumnType.Column_Name:
                        return PMObject.Name;
                    case SEColumnType.Column_Description:
                        return PMObject.Description;
                    default:
                        break;
                }
            }
            return string.Empty;
        }

        public abstract SEColumnProperty GetColumnProperty(SEColumnType columnType);

        public virtual void GetIconAndOverLay(IconArg icon, IconArg overlay)
        {
            // Fills the caller's two IconArg objects in place through Update. When PMObject or its
            // IconInfo is null, they keep the values the caller gave them, which for new instances
            // is the "image.Error" bitmap.
            if(PMObject != null)
            {
                var iconInfo = PMObject.IconInfo;
                if(iconInfo != null)
                {
                    icon.Update(GetIcon(iconInfo.IconName, this));
                    overlay.Update(GetIcon(iconInfo.OverlayName, this));
                }
            }
        }
        #endregion // ISEItemNode

        #region IPMObject expression overrides

        /// <summary>
        /// Every forwarding member reads this on each call, so the node always reflects whatever
        /// object the subclass currently returns, including null.
        /// </summary>
        public abstract IPMObject PMObject { get; }

        #endregion // IPMObject expression overrides

        #region IUpdatable Members

        public virtual void Update()
        {
            // Reports a change of this node's model object to the root with update style None. The
            // as cast passes null when the model object is not of the concrete PMObject class.
            PMZalreTix.Root.OnPMChanged(PMObject as PMObject, PMObjectUpdateStyle.None);
        }

        #endregion

        public abstract SEItemNodeType NodeType { get; }

        /// <summary>
        /// Nothing is released here.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
