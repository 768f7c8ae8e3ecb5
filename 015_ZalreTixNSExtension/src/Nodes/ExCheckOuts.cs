using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections;
using ZalreTix.Client.PM;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.NSExtension.Helper.Cache;
using ZalreTix.Remote.Dto;
using ZalreTix.Client.UIAdapters;
using Com.EltaNex.UI;
using ZalreTix.NSExtension.Helper.Column;
using Com.EltaNex.Common.Localization;
using ZalreTix.NSExtension.Helper;

namespace ZalreTix.NSExtension.Nodes
{
	/// <summary>
	/// Folder listing the checked-out documents.
	/// </summary>
	public class ExCheckOuts : NSEFolder, IExNode, IUpdatable
	{
        #region FIELDS
        /// <summary>
        /// All three are assigned once in the constructor.
        /// </summary>
        private readonly IPMObject pmObject = null;
        private readonly FolderDeserializer deserializer = null;
        private readonly DragDropHelper m_drag_drop_helper = null;
        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="pmObject">la racine des documents référencés dans ZalreTix</param>
        public ExCheckOuts(IPMObject pmObject)
        {
            // Id dereferences it without a check, so pmObject must not be null.
            this.pmObject = pmObject;
            deserializer = new FolderDeserializer(this);
            m_drag_drop_helper = new DragDropHelper(this);
        }

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Id du repertoire
        /// </summary>
        public Guid Id { get { return pmObject.Id; } }

        /// <summary>
        /// IPMObject associé au repertoire
        /// </summary>
        public IPMObject PMObject
        {
            get { return pmObject; }
        }

        /// <summary>
        /// Get the node lib
        /// </summary>
        public SEItemNodeType NodeType
        {
            get { return SEItemNodeType.CHECK_OUTS; }
        }
        #endregion

        #region IExNode IMPLEMENTATION
        /// <summary>
        /// IExNode interface implemmentation
        /// Fonction nécessaire pour la désinscription des evènements
        /// </summary>
        public void UnRegisterEvent()
        {
            // Ne rien faire
        }

        /// <summary>
        /// IExNode interface implemmentation
        /// </summary>
        public void Update()
        {
            // Ne rien faire
        }
        #endregion

        /// <summary>
        /// <see cref="GalleNia.EZNamespaceExtensions.NSEFolder"/>
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // The requested mask is ignored; this folder always reports exactly Folder and
            // Browsable.
            NSEItemAttributes attributes =
                    NSEItemAttributes.Folder |
                    NSEItemAttributes.Browsable;
            return attributes;
        }

        /// <summary>
        /// Return the icon of the node
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            // Any exception leaves the icon fields as the framework set them.
            try
            {
                // UseDllOrExe reads the icon from the file named by IconFile.
                e.IconExtractMode = IconExtractMode.UseDllOrExe;
                e.IconFile = Path.Combine(Environment.SystemDirectory, "shell32.dll");
                e.IconIndex = 3; // shell32's folder icon
            }
            catch { /* do nothing */}
        }

        /// <summary>
        /// Add Del.File menu item if we are in folder root
        /// In all case we make delegation of the menu toward window shell menu manager <see cref="MenuHelper.GetContextualMenus"/>
        /// </summary>
        public override void GetMenuItems(GetMenuitemsEventArgs e)
        {
            // No selected children means the menu is for the folder itself; OnExecuteMenuItem uses
            // the same test, so the two must stay in step.
            if(e.Children.Length==0)
            {
                e.Menu.AddItem(LocalizedString.Get("Menu.Del.File"),PMMenuVerb.EXTERNAL_DELETE.ToString(),string.Empty);
            }
            else
            {
                MenuHelper.GetContextualMenus(e);
            }
        }

        /// <summary>
        /// Make delegation
        /// </summary>
        public override void OnDrawMenuItem(NSEDrawItemEventArgs e)
        {
            // Base drawing runs first, then the helper; measuring below runs the helper first.
            base.OnDrawMenuItem(e);
            MenuHelper.OnDrawMenuItem(e);
        }

        /// <summary>
        /// Make delegation
        /// </summary>
        public override void OnMeasureMenuItem(NSEMeasureItemEventArgs e)
        {
            MenuHelper.OnMeasureMenuItem(e);
            base.OnMeasureMenuItem(e);
        }

        /// <summary>
        /// If we are in root folder do Menu Del.File else do delegation
        /// </summary>
        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            // No verb is checked here: any command with no children deletes the checked-out files.
            if (e.Children.Length == 0)
                MenuHelper.DeleteCheckOuts(this);
            else
                MenuHelper.ExecuteMenuItem(e, this.PMObject);
        }

        /// <summary>
        /// Serialize the children
        /// <see cref="FolderDeserializer.GetChildren"/>
        /// </summary>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            // With no deserializer the folder lists nothing rather than failing.
            if (deserializer == null)
                return new ArrayList();
            // Children are enumerated through a PMNotSyncDocument wrapper around this folder's
            // object.
            PMNotSyncDocument currentDocument = new PMNotSyncDocument(this.PMObject);
            return deserializer.GetChildren(currentDocument, e);
        }

        /// <summary>
        /// <see cref="GalleNia.EZNamespaceExtensions.NSEFolder.GetColumns"/>
        /// </summary>
        public override ShellColumn[] GetColumns()
        {
            return SEShellColumnBuilder.Get().FolderFileColumns;
        }

        /// <summary>
        /// Serialize this folder in explorer own serialization format
        /// </summary>
        /// <param name="writer">binary writer</param>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            // Writes nothing when no deserializer is set, leaving the folder's serialized form
            // empty.
            if (deserializer != null)
                deserializer.Serialize(this, writer);
        }

        /// <summary>
        /// Deserialize the children of this folder
        /// </summary>
        /// <param name="reader">binary reader</param>
        /// <returns>the instance of the file deserialized</returns>
        public override NSEItem DeserializeChild(BinaryReader reader)
        {
            if (deserializer != null)
                return deserializer.DeserializeChild(reader);
            else
                return null;
        }

        /// <summary>
        /// Get the display name of the root folder
        /// </summary>
        public override string GetDisplayName()
        {
            try
            {
                // While disconnected, or on any exception, the name is empty; otherwise the
                // localized label is wrapped in asterisks.
                if (ExplorerSrv.Instance.ConnectionOpened)
                    return string.Format("*{0}*", LocalizedString.Get("Menu.ChkOutFiles"));
                else
                    return string.Empty;
            }
            catch { return string.Empty; }
        }
    }
}
