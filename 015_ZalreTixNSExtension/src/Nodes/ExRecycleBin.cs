/*
 * Shows a group's recycle bin as a shell folder. The PMRecycleBin supplies identity and
 * attributes, while the listed children come from a trash folder created for the same group id.
 * Deleting selected items runs the private delete verb through PMTrashHelper. Dropping items of
 * this namespace deletes them from their group, and file drops go to the DragDropHelper. Menus are
 * split by MenuHelper into background and contextual sets, and most actions need an open
 * connection.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.NSExtension.Helper;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.NSExtension.Helper.Column;
using ZalreTix.NSExtension.Helper.Views;
using ZalreTix.Remote.Dto;
using ZalreTix.NSExtension.Helper.Cache;

namespace ZalreTix.NSExtension.Nodes
{
    class ExRecycleBin : NSEFolder, IExNode, IUpdatable
    {
        #region Members
        private readonly FolderDeserializer deserializer;
        private readonly PMRecycleBin pmRecycle;
        private readonly PMTrashFolder pmTrashFolder;
        #endregion
        /// <summary>
        /// Created in the constructor and used for drag feedback and for drops that carry file
        /// data.
        /// </summary>
        private readonly DragDropHelper m_drag_drop_helper = null;
        /// <summary>
        /// Registers this node as the recycle bin's item node, then asks the root for a trash
        /// folder keyed by the same group id. GetChildren reads from that trash folder, not from
        /// the recycle bin object.
        /// </summary>
        public ExRecycleBin(PMRecycleBin pmGroup)
        {
            pmRecycle = pmGroup;
            pmRecycle.ItemNode = this;
            deserializer = new FolderDeserializer(this);
            pmTrashFolder = PMZalreTix.Root.CreatePMTrashFolder(pmGroup.Id);
            m_drag_drop_helper = new DragDropHelper(this);
        }

        #region Action
        /// <summary>
        /// Converts the selected children to model objects and looks up the owning group by this
        /// bin's id before running the private delete verb. Returns false when disconnected or on
        /// any failure. Failures are logged and shown to the user but not rethrown.
        /// </summary>
        public override bool OnDelete(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {
                    List<IPMObject> objs = MenuHelper.Convert(e.Children);
                    PMGroup group = PMZalreTix.Root.PMGroups[Id];
                    PMTrashHelper.ExecuteVerb(PMMenuVerb.PrivateDelete, objs, null, group);
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                NLogger.Log(exception);
                PMZalreTix.Root.PromptFactory.ShowError(exception, false);
                return false;
            }
        }

        /// <summary>
        /// Drops without file data are treated as items of this namespace and deleted from the bin
        /// object's group, while file drops go to the helper. Nothing happens while disconnected,
        /// and failures are only logged.
        /// </summary>
        public override void DragDrop(NSEDragEventArgs e)
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {
                    if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        var objs = MenuHelper.Convert(e.Data.Children);
                        PMFolder.Delete(PMObject.GroupId, objs);
                    }
                    else
                        m_drag_drop_helper.DragDrop(e);
                }
            }
            catch (Exception exception)
            {
                NLogger.Log(exception);
            }
        }

        public override void DragEnter(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragEnter(e);
        }

        public override void DragOver(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragOver(e);
        }
        #endregion

        #region EDC Section
        /// <summary>
        /// Falls back to Guid.Empty when no recycle bin object is held.
        /// </summary>
        public Guid Id
        {
            get
            {
                if (pmRecycle != null)
                    return pmRecycle.Id;
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Attributes are computed by AttributExtractor from the requested set and the recycle bin
        /// object.
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            return AttributExtractor.Get(0, requested, PMObject);
        }

        public IPMObject PMObject
        {
            get
            {
                return pmRecycle;
            }
        }

        public SEItemNodeType NodeType
        {
            get
            {
                return SEItemNodeType.RecycleBin;
            }
        }

        public void UnRegisterEvent()
        {
        }        
        #endregion

        #region Actions
        /// <summary>
        /// Validity depends only on the connection. An exception while checking counts as invalid.
        /// </summary>
        public override Boolean IsValid()
        {
            try
            {
                return ExplorerSrv.Instance.ConnectionOpened;
            }
            catch
            {
                return false;
            }
        }

        public override ShellColumn[] GetColumns()
        {
            return SEShellColumnBuilder.Get().FolderFileColumns;
        }

        /// <summary>
        /// The file and index are passed to the shell unchanged, relative to Shell32.dll in the
        /// system directory.
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            e.IconExtractMode = IconExtractMode.RelativePath;
            e.IconFile = Path.Combine(System.Environment.SystemDirectory, "Shell32.dll");
            e.IconIndex = -32;
        }

        /// <summary>
        /// Uses the localized deleted_node label. Remoting failures give an empty name silently,
        /// and any other failure is logged first.
        /// </summary>
        public override string GetDisplayName()
        {
            string result;
            try
            {
                result = LocalizedString.Get("deleted_node");
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                result = string.Empty;
            }
            catch (Exception exception)
            {
                NLogger.Log(exception);
                result = string.Empty;
            }
            return result;
        }

        public override void Serialize(BinaryWriter writer)
        {
            if (deserializer != null) deserializer.Serialize(this, writer);
        }

        public override NSEItem DeserializeChild(BinaryReader reader)
        {
            if (deserializer != null) return deserializer.DeserializeChild(reader);
            return null;
        }

        /// <summary>
        /// Children are listed from the trash folder created in the constructor.
        /// </summary>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            if (deserializer != null) return deserializer.GetChildren(pmTrashFolder, e);
            return new ArrayList();
        }

        /// <summary>
        /// Columns 35 and 10 both show the deleted_node label. Column 10 goes through
        /// GetDisplayName, so its failures become empty. Other columns are empty.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            object result = string.Empty;
            if (column.PropertyIdentifier == 35)
                result = LocalizedString.Get("deleted_node");
            else if (column.PropertyIdentifier == 10)
                result = GetDisplayName();
            return result;
        }

        /// <summary>
        /// Any two recycle bins compare equal, and a bin reports itself after every other kind of
        /// item.
        /// </summary>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            if (otherItem is ExRecycleBin)
                return 0;
            return 1;
        }

        /// <summary>
        /// Intercept menu items requests. We'll add our own set of menuitems
        /// </summary>
        /// <param name="e"></param>
        public override void GetMenuItems(GetMenuitemsEventArgs e)
        {
            // With no selected children, the background menus for the recycle bin object are
            // built. Otherwise the contextual menus for the selection are built.
            if (e.Children.Length == 0)
            {
                MenuHelper.GetBackGroundMenus(PMObject, e);
            }
            else
            {
                MenuHelper.GetContextualMenus(e);
            }                        
        }

        /// <summary>
        /// Intercept the Draw event to complete the list of menu items
        /// </summary>
        /// <param name="e"></param>
        public override void OnDrawMenuItem(NSEDrawItemEventArgs e)
        {
            // The base draws first and MenuHelper then draws. Measuring below runs the two calls
            // in the opposite order.
            base.OnDrawMenuItem(e);
            MenuHelper.OnDrawMenuItem(e);
        }

        public override void OnMeasureMenuItem(NSEMeasureItemEventArgs e)
        {
            MenuHelper.OnMeasureMenuItem(e);
            base.OnMeasureMenuItem(e);
        }

        
        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {            
            // Every verb, with or without a selection, goes to MenuHelper with the recycle bin as
            // the object.
            MenuHelper.ExecuteMenuItem(e, PMObject);
        }
        #endregion

        #region IUpdatable Members

        public void Update()
        {
        }
        #endregion

        /// <summary>
        /// Explicit interface forwarding to the base NotifyUpdated for callers holding the node as
        /// IExNode.
        /// </summary>
        void IExNode.NotifyUpdated() { this.NotifyUpdated(); }
    }
}
