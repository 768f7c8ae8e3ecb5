/*
 * Presents a document's history as a browsable shell folder whose children are produced by a
 * FolderDeserializer from the wrapped PMDocument. Drag, drop and data-object requests go to a
 * DragDropHelper, and menu building and execution go to MenuHelper. The text and data-object
 * callbacks check that the explorer service connection is open and swallow failures. A lost
 * connection therefore gives empty names and tips instead of exceptions in the shell.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.NSExtension.Helper;
using Com.EltaNex.Common.Localization;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.NSExtension.Helper.Column;
using ZalreTix.Remote.Dto;
using Com.EltaNex.UI;
using ZalreTix.NSExtension.Helper.Cache;

namespace ZalreTix.NSExtension.Nodes
{
    public class ExHistoryNode : NSEFolder, IExNode, IUpdatable
    {
        private readonly PMDocument pmDocument;
        /// <summary>
        /// Local validity flag. UnRegisterEvent clears it and SetValid sets it either way. It is
        /// one of the three conditions IsValid requires.
        /// </summary>
        private bool isValid = true;
        private readonly FolderDeserializer deserializer;
        private readonly DragDropHelper m_drag_drop_helper;

        /// <summary>
        /// The deserializer and drag-drop helper are bound to this node, so they are created here
        /// before the shell can ask for children or deliver drops.
        /// </summary>
        public ExHistoryNode(PMDocument document)
        {
            pmDocument = document;
            deserializer = new FolderDeserializer(this);
            m_drag_drop_helper = new DragDropHelper(this);
        }

        #region EDC Section

        /// <summary>
        /// Identity and underlying object come straight from the wrapped document, and NodeType is
        /// always History.
        /// </summary>
        public Guid Id
        {
            get
            {
                return pmDocument.Id;
            }
        }

        public IPMObject PMObject
        {
            get
            {
                return pmDocument;
            }
        }

        public SEItemNodeType NodeType
        {
            get
            {
                return SEItemNodeType.History;
            }
        }

        #endregion
        public void SetValid(Boolean state)
        {
            isValid = state;
        }
        /// <summary>
        /// Valid only while the document is not deleted, the local flag is set and the connection
        /// is open. Any exception while checking, such as a failed remote call, makes the node
        /// invalid.
        /// </summary>
        public override Boolean IsValid()
        {
            try
            {
                return !pmDocument.IsDeleted && isValid && ExplorerSrv.Instance.ConnectionOpened;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Unlike SetValid, this only clears the flag, so the node stays invalid until
        /// SetValid(true) is called.
        /// </summary>
        public void UnRegisterEvent()
        {
            isValid = false;
        }
        public void Update()
        {
        }

        #region Actions
        public override bool OnOpen(ExecuteMenuitemsEventArgs e)
        {
            return MenuHelper.OnOpen(e);
        }

        public override void DragDrop(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragDrop(e);
        }

        public override void DragEnter(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragEnter(e);
        }

        public override void DragOver(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragOver(e);
        }

        /// <summary>
        /// Returns fixed attributes whatever the shell requested: a browsable folder that accepts
        /// drops.
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            NSEItemAttributes attributes = NSEItemAttributes.IsFolder | NSEItemAttributes.Browsable | NSEItemAttributes.DropTarget;
            return attributes;
        }

        /// <summary>
        /// Data objects are built only while connected. Errors are swallowed, so a failure leaves
        /// the event unfilled.
        /// </summary>
        public override void GetDataObject(GetDataObjectEventArgs e)
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                    m_drag_drop_helper.GetDataObject(e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Two history nodes are ordered by the base comparison. Against any other item this one
        /// reports -1, placing itself first from its own side.
        /// </summary>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            if (otherItem is ExHistoryNode)
            {
                return base.CompareTo(otherItem, column);
            }
            return -1;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            try
            {
                e.IconExtractMode = IconExtractMode.Resource;
                e.IconFile = Environment.SystemDirectory;
            }
            catch
            {
            }
        }

        /// <summary>
        /// With nothing selected, the menu has a single delete entry tagged with the HistoryRemove
        /// verb. With a selection, the shared contextual menus are used.
        /// </summary>
        public override void GetMenuItems(GetMenuitemsEventArgs e)
        {
            if (e.Children.Length == 0)
            {
                e.Menu.AddItem(LocalizedString.Get("Menu.Del.File"), PMMenuVerb.HistoryRemove.ToString(), String.Empty);
            }
            else
            {
                MenuHelper.GetContextualMenus(e);
            }
        }

        public override void OnDrawMenuItem(NSEDrawItemEventArgs e)
        {
            base.OnDrawMenuItem(e);
            MenuHelper.OnDrawMenuItem(e);
        }

        public override void OnMeasureMenuItem(NSEMeasureItemEventArgs e)
        {
            MenuHelper.OnMeasureMenuItem(e);
            base.OnMeasureMenuItem(e);
        }

        /// <summary>
        /// Mirrors GetMenuItems: with an empty selection the only item offered was the delete
        /// entry, so the history is deleted. Otherwise the verb runs against the selection with
        /// this node's document passed as the object.
        /// </summary>
        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            if (e.Children.Length == 0)
                MenuHelper.DeleteHistory(this);
            else 
                MenuHelper.ExecuteMenuItem(e, PMObject);
        }

        /// <summary>
        /// Children are resolved by the deserializer from the wrapped document. The empty list
        /// applies only if the deserializer is missing.
        /// </summary>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            if (deserializer != null) return  deserializer.GetChildren(pmDocument, e);
            return new ArrayList();
        }

        public override ShellColumn[] GetColumns()
        {
            return SEShellColumnBuilder.Get().FolderFileColumns;
        }

        /// <summary>
        /// Only the column with identifier 10 has a value, the display name. Every other column,
        /// and a remoting failure, yields an empty string.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            object result = string.Empty;
            try
            {
                if (column.PropertyIdentifier == 10)
                    return GetDisplayName();
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Serialization and child deserialization go through the same deserializer, so what is
        /// written here matches what DeserializeChild reads back.
        /// </summary>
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
        /// Wraps the localized history label for the document's real name in pipes, so a label X
        /// becomes |X|. The name is empty when disconnected or when the call fails.
        /// </summary>
        public override string GetDisplayName()
        {
            try {
            if (ExplorerSrv.Instance.ConnectionOpened)
                return string.Format("|{0}|", LocalizedString.Get("Label.history_of", pmDocument.RealName));
            return string.Empty;
            
            }catch{
                return string.Empty;
            }
        }

        /// <summary>
        /// Same localized label as the display name but without the pipes.
        /// </summary>
        public override string GetInfoTip()
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {
                    return LocalizedString.Get("Label.history_of", pmDocument.RealName);
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Explicit interface forwarding to the base NotifyUpdated, so code holding the node as
        /// IExNode can trigger a refresh.
        /// </summary>
        void IExNode.NotifyUpdated() { this.NotifyUpdated(); }
    }
}
