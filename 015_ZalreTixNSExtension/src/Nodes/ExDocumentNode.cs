/*
 * Represents one ZalreTix document as a shell namespace item, reading its name, columns, info tip,
 * icons and file descriptor from the wrapped PMDocument. Most of these values are read only while
 * ExplorerSrv reports an open connection; otherwise they fall back to empty values or the base
 * implementation. Icons follow two paths chosen by the OS major version. Below 6, the state
 * overlay is merged into the icons themselves in GetIcons and GetIconFileAndIndex. From 6 upward,
 * the plain icon for the extension is returned and GetOverlayIcon supplies the state overlay
 * separately. GetOverlayFile maps a document state to its overlay file, and CompareTo orders items
 * using GetColumnValue.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using GalleNia.EZNamespaceExtensions;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.PM;
using ZalreTix.NSExtension.Helper;
using ZalreTix.NSExtension.Helper.Cache;
using ZalreTix.Remote.Dto;
using Com.EltaNex.UI;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.NSExtension.Nodes
{
    /// <summary>
    /// Tous les fichiers avec une icone conforme en fonction de leurs états
    /// </summary>
    class ExDocumentNode : NSEItem , IExNode, IUpdatable
    {
        #region FIELDS
        /// <summary>
        /// Set by the public constructor; most members read it inside try blocks, so a failing
        /// remote call degrades to an empty value or a logged message.
        /// </summary>
        protected PMDocument pmDocument = null;
        protected FolderDeserializer deserializer = null;
        #endregion

        #region PROTECTED PROPERTIES
        protected FolderDeserializer Deserializer
        {
            get { return deserializer; }
        }
        #endregion

        #region PUBLIC PROPERTIES
        public Guid Id
        {
            // Guid.Empty is returned when no document is attached, as after the protected
            // constructor.
            get { return (pmDocument != null) ? pmDocument.Id : Guid.Empty; }
        }
        public IPMObject PMObject
        {
            get { return this.pmDocument; }
        }

        /// <summary>
        /// Virtual so that derived node types can report a different SEItemNodeType.
        /// </summary>
        public virtual SEItemNodeType NodeType
        {
            get { return SEItemNodeType.FILE; }
        }
        #endregion

        #region IExNode IMPLEMENTATION
        /// <summary>
        /// IExNode interface implemmentation
        /// </summary>
        public void UnRegisterEvent()
        {
            // Ne rien faire
        }
        #endregion

        /// <summary>
        /// <see cref="GalleNia.EZNamespaceExtensions.NSEFolder"/>
        /// </summary>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // The attribute set comes from AttributExtractor applied to the document, starting
            // from None.
            return AttributExtractor.Get(NSEItemAttributes.None, requested, this.PMObject);
        }

        /// <summary>
        /// Get the icon for the document
        /// Take the icon of the viewer or the default one
        /// </summary>
        /// <param name="e">event</param>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            try
            {
                // When the connection is closed, the base icon is used instead of querying the
                // document.
                if (ExplorerSrv.Instance.ConnectionOpened)
                {
                    // Below major version 6, the overlay state is folded into both the index and
                    // the file value, so the result depends on the document state as well as on
                    // its extension.
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        e.IconExtractMode = GalleNia.EZNamespaceExtensions.IconExtractMode.UseFileName;
                        // Take Overlay info
                        PMIconInfo icm = pmDocument.IconInfo;
                        e.IconIndex = (int)icm.OverlayName + GalleNia.EZNamespaceExtensions.Utils.GetSystemIconIndexFromExtension(pmDocument.Extension, GetSystemIconIndexFlags.ObtainSmallIcon);
                        e.IconFile = icm.OverlayName + pmDocument.FullPath;
                    }
                    else
                    {
                        // From version 6, only the large system icon index for the extension is
                        // returned; the state overlay is supplied by GetOverlayIcon.
                        e.IconExtractMode = GalleNia.EZNamespaceExtensions.IconExtractMode.UseIndexOnly;
                        e.IconIndex = GalleNia.EZNamespaceExtensions.Utils.GetSystemIconIndexFromExtension(pmDocument.Extension, GetSystemIconIndexFlags.ObtainLargeIcon);
                    }
                }
                else
                    base.GetIconFileAndIndex(e);
            }
            catch { base.GetIconFileAndIndex(e); }
        }

        /// <summary>
        /// Supplies a separate overlay only from major version 6; older versions get the base
        /// behaviour because GetIcons paints the overlay into the icon itself.
        /// </summary>
        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            try
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    PMIconInfo icm = pmDocument.IconInfo;
                    // For a state with no mapping, GetOverlayFile returns an empty string, so
                    // Path.Combine yields the directory itself. File.Exists is false for a
                    // directory, which leads to NoOverlayIcon.
                    string overlayFile = System.IO.Path.Combine(ZalreTixRoot.ExplorerDirectory, ExDocumentNode.GetOverlayFile(icm.OverlayName));
                    if (System.IO.File.Exists(overlayFile))
                    {
                        e.OverlayIconType = OverlayIconType.UseIconFromFile;
                        e.IconFile = overlayFile;
                    }
                    else
                        e.OverlayIconType = OverlayIconType.NoOverlayIcon;

                }
                else
                    base.GetOverlayIcon(e);   
            }
            catch { base.GetOverlayIcon(e); }
        }

        /// <summary>
        /// Redéfini par défaut pour windows XP pour ne pas ecraser l'icone
        /// </summary>
        public override void GetIcons(GetIconsEventArgs e)
        {
            // Only below major version 6 are the icons built here. When the connection is closed
            // on those versions, neither handle is set and the base method is not called.
            if (Environment.OSVersion.Version.Major < 6)
            {
                try
                {
                    if (ExplorerSrv.Instance.ConnectionOpened)
                    {
                        System.Drawing.Bitmap hsmallBtm = null;
                        // Both bitmaps are taken from the extension's system icons before any
                        // overlay is drawn on them.
                        System.Drawing.Bitmap hlargeBtm = ImageHelper.GetIconOfFileExt(pmDocument.Extension, ImageHelper.IconSize.Large).ToBitmap();
                        hsmallBtm = ImageHelper.GetIconOfFileExt(pmDocument.Extension, ImageHelper.IconSize.Small).ToBitmap();
                        // take the overlay
                        PMIconInfo icm = pmDocument.IconInfo;
                        string overlayFile = System.IO.Path.Combine(ZalreTixRoot.ExplorerDirectory, ExDocumentNode.GetOverlayFile(icm.OverlayName));
                        if (!string.IsNullOrEmpty(overlayFile))
                        {
                            if (System.IO.File.Exists(overlayFile))
                            {
                                // The small overlay follows the size the shell requests, while the
                                // large overlay is always loaded at 48 by 48.
                                Size sizeSmall = new Size(e.SmallIconSize, e.SmallIconSize);
                                Size sizeLarge = new Size(48, 48);
                                // info size overlay
                                Icon overlay = new Icon(overlayFile, sizeSmall);
                                ImageHelper.SetOverlay(hsmallBtm, overlay, sizeSmall);
                                Icon overlayLarge = new Icon(overlayFile, sizeLarge);
                                ImageHelper.SetOverlay(hlargeBtm, overlayLarge, sizeLarge);
                            }
                        }
                        // The icons are converted to handles at the sizes the shell asked for,
                        // whether or not an overlay was painted.
                        e.HLargeIcon = ImageHelper.MakeIcon(hlargeBtm, e.LargeIconSize, false);
                        e.HSmallIcon = ImageHelper.MakeIcon(hsmallBtm, e.SmallIconSize, false);
                    }
                }
                catch { base.GetIcons(e); }
            }
            else
                base.GetIcons(e);
        }

        #region STATIC MEMBER OVERLAY
        /// <summary>
        /// extraction de la représentation associé à l'état du document
        /// les overlays sous xp sont en doublon
        /// </summary>
        /// <param name="iconName">nom de l'icone</param>
        /// <returns>image icone</returns>
        public static string GetOverlayFile(IconName iconName)
        {
            // Maps a document state to an icon path relative to ZalreTixRoot.ExplorerDirectory;
            // unmapped states return an empty string, which callers treat as no overlay.
            switch (iconName)
            {
                case IconName.synchro_draft:
                    return "Helper\\Icon\\sum_conflict.ico";
                case IconName.sync_update_file_sum:
                    return "Helper\\Icon\\icon.FileSum.ico";
                case IconName.sync_deleted_quarantine:
                    return "Helper\\Icon\\icon.ReleaseQuarantine.ico";
                case IconName.sync_deleted:
                    return "Helper\\Icon\\icon.sync_deleted.ico";
                case IconName.sync_del_definitifly:
                    return "Helper\\Icon\\bullet_delete.ico";
                case IconName.synchro:
                    return "Helper\\Icon\\synchro.ico";
                case IconName.conflict_synchro_open:
                    return "Helper\\Icon\\conflict_open.ico";
                case IconName.synchro_process:
                    return "Helper\\Icon\\coming_conflict.ico";
                case IconName.check_out:
                    return "Helper\\Icon\\pencil.ico";
                case IconName.synchro_conflict:
                    return "Helper\\Icon\\conflict.ico";
                case IconName.sync_valideted_conflict:
                    return "Helper\\Icon\\validatedconflict.ico";
                case IconName.sync_updated:
                    return "Helper\\Icon\\tick.ico";
                default :
                    return string.Empty;
            }
        }
        #endregion

        #region MEMBERS OUTLOOK SUPPORT : DROP
        /// <summary>
        /// Handles drag and drop for this node; DragDrop, DragEnter and DragOver all forward to it.
        /// </summary>
        protected DragDropHelper m_drag_drop_helper = null;
        /// <summary>
        /// Leaves pmDocument, the deserializer and the drag-drop helper null for derived types to
        /// set; Id then returns Guid.Empty.
        /// </summary>
        protected ExDocumentNode() { }
        /// <summary>
        /// A PMDocument keeps one ItemNode. Any earlier node for the same document has its events
        /// unregistered before this node takes its place.
        /// </summary>
        public ExDocumentNode(PMDocument pmDocument)
        {
            this.pmDocument = pmDocument;
            // unregister to former events
            if (this.pmDocument.ItemNode != null && this.pmDocument.ItemNode is IExNode)
                ((IExNode)this.pmDocument.ItemNode).UnRegisterEvent();
            // From here the document points back to this node, so later replacements will call
            // this node's UnRegisterEvent.
            this.pmDocument.ItemNode = this;
            deserializer = new FolderDeserializer(this);
            m_drag_drop_helper = new DragDropHelper(this);
        }

        /// <summary>
        /// <see cref="ZalreTix.NSExtension.Helper.DragDropHelper"/>
        /// </summary>
        public override void DragDrop(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragDrop(e);
        }

        /// <summary>
        /// <see cref="ZalreTix.NSExtension.Helper.DragDropHelper"/>
        /// </summary>
        public override void DragEnter(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragEnter(e);
        }

        /// <summary>
        /// <see cref="ZalreTix.NSExtension.Helper.DragDropHelper"/>
        /// </summary>
        public override void DragOver(NSEDragEventArgs e)
        {
            m_drag_drop_helper.DragOver(e);
        }
        #endregion

        /// <summary>
        /// Get the real name of the document (use to show the name in edition)
        /// </summary>
        /// <param name="flags">DisplayNameFlags.ForEditing</param>
        /// <returns>le nom du fichier sans extension</returns>
        public override string GetDisplayNameEx(GalleNia.EZNamespaceExtensions.DisplayNameFlags flags)
        {
            // Only the ForEditing flag selects the editable RealName; every other flag combination
            // uses GetDisplayName.
            if ((flags & DisplayNameFlags.ForEditing) == DisplayNameFlags.ForEditing)
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {
                    try
                    {
                        // A remoting failure gives an empty edit name, while any other error is
                        // logged and also gives an empty string.
                        return pmDocument.RealName;
                    }
                    catch (System.Runtime.Remoting.RemotingException) { return string.Empty; }
                    catch (Exception ex) 
                    {
                        Helper.NLogger.Log(ex);
                        return string.Empty;
                    }
                }
                else
                    return string.Empty;
            }
            else
                return GetDisplayName();
            
        }

        /// <summary>
        /// Get the name of the document
        /// </summary>
        /// <returns>le nom du fichier avec extension</returns>
        public override string GetDisplayName()
        {
            string nameFile = string.Empty;
            try
            {
                // When disconnected the name stays empty; a non-remoting error puts the exception
                // message in place of the name.
                if (ExplorerSrv.Instance.ConnectionOpened)
                    nameFile = pmDocument.Name;
            }
            catch (System.Runtime.Remoting.RemotingException) { nameFile = string.Empty; }
            catch (Exception ex)
            {
                Helper.NLogger.Log(ex);
                nameFile = ex.Message;
            }
            return nameFile;
        }

        /// <summary>
        /// Serialize this folder in explorer own serialization format
        /// </summary>
        /// <param name="writer">binary writer</param>
        public override void Serialize(System.IO.BinaryWriter writer)
        {
            if (deserializer != null)
                deserializer.Serialize(this, writer);
        }

        /// <summary>
        /// Determine si l'objet mappé est valide
        /// </summary>
        /// <returns>la valeur de la validité de l'objet mappé</returns>
        public override bool IsValid()
        {
            // The connection is checked first, so the document is not queried while disconnected;
            // any exception makes the item invalid.
            try { return ExplorerSrv.Instance.ConnectionOpened && !pmDocument.IsDeleted; }
            catch { return false; }
        }

        /// <summary>
        /// Get the value of a column for the document
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            object result = string.Empty;
            try
            {
                // The cast runs before the switch, so it applies to every column, not only to the
                // date and version cases.
                XDocument fileInfo = (XDocument)pmDocument.Object;
                // Each property identifier selects one document value; identifiers not listed give
                // an empty string.
                switch (column.PropertyIdentifier)
                {
                    case 10:
                        result = pmDocument.RealName;
                        break;
                    case 31:
                        result = fileInfo.DateCreate.ToLocalTime();
                        break;
                    case 34:
                        result = fileInfo.DateUpdate.ToLocalTime();
                        break;
                    case 30:
                        result = pmDocument.AuthorName;
                        break;
                    case 40:
                        result = pmDocument.Progression;
                        break;
                    case 36:
                        // The size is shown as formatted text, so sorting on this column compares
                        // strings.
                        result = SizeStrFromLength(pmDocument.Size);
                        break;
                    case 38:
                        result = fileInfo.Version + 1 /*la version est incrémenté dans l'évènement Checkin, on retourne la prochaine version*/;
                        break;
                    case 39:
                        result = this.Id;
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
            }
            catch (System.Runtime.Remoting.RemotingException) { }
            catch (Exception ex)
            {
                // After a remoting failure the result stays as it was, usually an empty string;
                // other errors show the exception message in the cell and are logged.
                result = ex.Message;
                Helper.NLogger.Log(ex);
            }
            return result;
        }

        /// <summary>
        /// Get the info tip for a document
        /// </summary>
        /// <returns>a string containing information regarding a file</returns>
        public override string GetInfoTip()
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                    return pmDocument.InfoTip;
                else
                    return string.Empty;
            }
            catch (Exception ex) 
            { 
                Helper.NLogger.Log(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Uses integer division at each step, so fractions are dropped. For example, 5,000,000
        /// becomes 4882 K, which is not below 1024, then 4, giving 4 M followed by the localized
        /// byte suffix.
        /// </summary>
        public static string SizeStrFromLength(long length)
        {
            string suffixeByte = LocalizedString.Get("Size.Byte");

            // Zero or negative lengths return a fixed, non-localized text instead of the localized
            // suffix.
            if (length <= 0)
                return "0 bytes";
            if (length < 1024)
                return length.ToString() + " " + suffixeByte;

            length = length / 1024;
            if (length < 1024)
                return length.ToString() + " K" + suffixeByte;

            length = length / 1024;
            if (length < 1024)
                return length.ToString() + " M" + suffixeByte;

            length = length / 1024;
            return length.ToString() + " G" + suffixeByte;
        }

        /// <summary>
        /// Appelé lorsqu'on un element de la colonne courante est changé sur le élément
        /// </summary>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            // Folder and history nodes sort before documents, and the recycle bin sorts after
            // them; any other non-document item also sorts before this node.
            if (otherItem is ExFolderNode)
                return 1;
            else if (otherItem is ExHistoryNode)
                return 1;
            else if (otherItem is ExRecycleBin)
                return -1;
            else
            {
                ExDocumentNode document = otherItem as ExDocumentNode;
                if (document != null)
                {
                    // Two nodes for the same document compare equal whatever the column.
                    if (this.Id == document.Id)
                        return 0;
                    object thisValue = this.GetColumnValue(column);
                    object otherValue = otherItem.GetColumnValue(column);
                    try
                    {
                        // Comparer.Default throws ArgumentException when the two values have
                        // incompatible types, for example a DateTime against the empty string left
                        // by a failed read.
                        return Comparer.Default.Compare(thisValue, otherValue);
                    }
                    catch (ArgumentException)
                    {
                        // In that case both values are compared as text, with null becoming an
                        // empty string.
                        return Comparer.Default.Compare(Convert.ToString(thisValue), Convert.ToString(otherValue));
                    }
                }
                else
                    return 1;
            }
        }
        /// <summary>
        /// IExNode interface implemmentation
        /// </summary>
        public void Update()
        {
            // Ne rien faire
        }

        /// <summary>
        /// Change the name of the document if necessary
        /// </summary>
        /// <param name="e">parameter</param>
        /// <returns>true if operation is successfull</returns>
        public override bool OnChangeName(ChangeNameEventArgs e)
        {
            try
            {
                // The result of Rename is returned directly as the success of the shell rename.
                return pmDocument.Rename(e.NewName);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user rather than logged, and false marks the rename as
                // unsuccessful.
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
                return false;
            }
        }

        public override FileDescriptor GetFileDescriptor()
        {
            // Placeholder values named Error, with the current time and a size of zero, remain
            // when disconnected.
            FileDescriptor e = new FileDescriptor();
            e.Attributes = FileAttributes.Normal;
            e.FileName = "Error";
            e.CreationTime = DateTime.Now;
            e.LastAccessTime = DateTime.Now;
            e.LastWriteTime = DateTime.Now;
            e.FileSize = 0;
            // Fields are assigned in order, so a failure partway keeps the real values already
            // read and the placeholders for the rest.
            if (ExplorerSrv.Instance.ConnectionOpened)
            {
                try
                {
                    e.FileName = this.PMObject.RealName;
                    e.CreationTime = pmDocument.DateCreate.ToLocalTime();
                    e.LastAccessTime = pmDocument.DateUpdate.ToLocalTime();
                    // The last-write time copies the last-access time, and both come from
                    // DateUpdate.
                    e.LastWriteTime = e.LastAccessTime;
                    e.FileSize = pmDocument.Size;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (Exception ex)
                {
                    Helper.NLogger.Log(ex);
                }
            }
            return e;
        }
    }
}
