/*
 * Represents one remote document as a shell namespace item: the name, columns, icons, tooltip and
 * file descriptor the shell asks for are read live from the document that the shared remote helper
 * loads by id. Dropping files onto the item and renaming it first check the user's EDIT permission
 * through the same helper, then hand off to the document UI logic or the rename action. Most
 * methods test CanRemoteConnect first and swallow RemotingException, so a lost connection yields
 * empty or default values instead of errors. Other exceptions are shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using GalleNia.EZNamespaceExtensions;
using Com.EltaNex.Common.CalneDex.Permissions;
using ZalreTixWinExplorer.Helper;
using ZalreTixWinExplorer.Helper.Menu;
using ZalreTixWinExplorer.Helper.Cache;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTixWinExplorer.Helper.Forms;
using SEInterfaces.Remotable;
using System.Runtime.Remoting;
using ZalreTixWinExplorer.Helper.Icon;


namespace ZalreTixWinExplorer
{
    class SEDocument : SEItemNode
    {
        /// <summary>
        /// Shared by every instance and by subclasses; the three service properties below all
        /// return this same object through different interfaces.
        /// </summary>
        protected static SERemoteHelper remoteHelper = SERemoteHelper.Get();

        /// <summary>
        /// Fixed at construction: Document by default, or RecycleDocument when the second
        /// constructor is told the item is in the recycle bin. Subclasses may override Type
        /// instead.
        /// </summary>
        readonly ItemType itemType;
        private Guid id;
        #region Constructors
        /// <summary>
        /// For a standard document
        /// </summary>
        /// <param name="id">document's id</param>
        public SEDocument(Guid id)
        {
            this.id = id;
            itemType = ItemType.Document;
        }

        /// <summary>
        /// Document recycled or not
        /// </summary>
        /// <param name="id">document's id</param>
        /// <param name="inRecycleBin">document recycled or not</param>
        public SEDocument(Guid id, bool inRecycleBin):this(id)
        {
            // Runs after the chained constructor has set Document, so this assignment replaces it;
            // a readonly field may be assigned in either constructor body.
            if (inRecycleBin)
                itemType = ItemType.RecycleDocument;
        }
        #endregion

        #region Public Properties
        public bool IsIndexed
        {
            // True only when the Indexed flag bit is set in the document's Characteristics;
            // reading it loads the remote document.
            get { return (RemoteDocument.Characteristics & (SEInterfaces.DocCharact.Indexed)) == (SEInterfaces.DocCharact.Indexed); }
        }

        public string Key
        {
            // Depends on Type as well as Id, so a recycled and a normal document with the same id
            // pass different inputs to CreatesKey.
            get { return ObjectCacheManager.CreatesKey(this.Id,this.Type); }
        }
        #endregion

        #region Public Members
        public override Guid Id
        {
            get
            {
                return this.id;
            }
        }


        static SEInterfaces.UILogic.IDocumentLogic DocumentUILogic
        {
            get { return remoteHelper.DocumentUILogic; }
        }

        /// <summary>
        /// object's parent
        /// </summary>
        public new SEFolderNode ParentSEFolder
        {
            get
            {
                // Null when the parent is not an SEFolderNode.
                return this.ParentFolder as SEFolderNode;
            }
            set
            {
                // The new modifier hides the base property; a value that is not an NSEFolder is
                // stored as null.
                base.ParentFolder = value as NSEFolder;
            }
        }

        public override ItemType Type
        {
            get
            {
                return itemType;
            }
        }

        #endregion

        #region RemoteItems

        private static SEInterfaces.Remotable.IRemoteDocumentService DocumentService
        {
            get { return remoteHelper; }
        }

        private static SEInterfaces.Remotable.IRemotePeerService PeerService
        {
            get { return remoteHelper; }
        }

        private static SEInterfaces.Remotable.IRemotePermissionManager PermissionService
        {
            get { return remoteHelper; }
        }

        public SEInterfaces.Remotable.IRemoteDocument RemoteDocument
        {
            // Each read calls LoadDocumentById again, and the methods below read this property
            // several times per call, each one a separate LoadDocumentById call.
            get { return DocumentService.LoadDocumentById(id); }
        }

        #endregion
        #region Members from SEItem
        public override bool IsValid()
        {
            // Validity depends only on whether the remote side is reachable, not on the document
            // itself.
            return remoteHelper.CanRemoteConnect;

        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // The requested mask is ignored. When disconnected, or when Type is anything other
            // than Document (for example a recycled document), no capabilities are granted.
            NSEItemAttributes outAttributes = NSEItemAttributes.None;
            if (remoteHelper.CanRemoteConnect)
            {
                if (this.Type == ItemType.Document)
                {
                    outAttributes |= NSEItemAttributes.CanCopy;
                    outAttributes |= NSEItemAttributes.CanMove | NSEItemAttributes.CanDelete;
                    outAttributes |= NSEItemAttributes.CanRename | NSEItemAttributes.DropTarget;
                    outAttributes |= NSEItemAttributes.FileSystem;
                }
            }
            return outAttributes;
        }

        public override void DragDrop(NSEDragEventArgs e)
        {
            try
            {
                // Permission is checked before the dragged data is examined, so a user without
                // EDIT gets the rights error even for unsupported data.
                var perms = PermissionService.GetPermission(this.Id);

                if (perms.hasPerm(RightEnum.EDIT))
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    {
                        // The as cast gives null when the FileDrop payload is not a string array,
                        // and the drop then does nothing.
                        string[] dropFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
                        if (dropFiles != null)
                        {
                            // Copying into a List gives the callback its own collection, which
                            // AddFilesAsNewVersions receives together with the document id and the
                            // window handle.
                            List<string> filesList = new List<string>();
                            filesList.AddRange(dropFiles);
                            //For update existing document
                            MethodInvoker showWind = delegate
                            {
                                DocumentUILogic.AddFilesAsNewVersions(this.Id, filesList, e.HWnd);
                            };
                            // BeginInvoke runs the delegate on a thread-pool thread, so the drop
                            // handler returns at once and the drop effect is reported before the
                            // new versions are added.
                            showWind.BeginInvoke(null, null);
                            e.Data.PerformedDropEffect = e.Effect;
                        }
                    }
                    else
                        MessageBoxHelper.ShowError(LocalizedString.Get("Brrrrrrrrrrrrrrrrrrrrrrrrr"));
                }
                else
                    throw new ExplorerException(LocalizedString.Get(RightsEventCauses.UpdateCanceledEvent.ToString()));
            }
            catch (RemotingException)
            {
            }
            catch (ExplorerException ex)
            {
                // Reached from the EDIT check above, which throws ExplorerException with the
                // localized rights message so that the message is shown here; RemotingException is
                // dropped silently.
                MessageBoxHelper.ShowError(ex.Message);
            }
        }

        public override void DragEnter(NSEDragEventArgs e)
        {
            try
            {
                // When disconnected, this method leaves Effect as it was.
                if (remoteHelper.CanRemoteConnect)
                {
                    // KeyState bits 4 and 8 are Shift and Ctrl: Ctrl+Shift links, Shift alone
                    // moves and anything else copies. For example, 12 gives Link and 5 (left
                    // button plus Shift) gives Move. Data that carries Children is refused.
                    if (e.Data.Children != null)
                        e.Effect = DragDropEffects.None;
                    else if (((e.KeyState & 8) != 0) && ((e.KeyState & 4) != 0))
                        e.Effect = DragDropEffects.Link;
                    else if ((e.KeyState & 4) != 0)
                        e.Effect = DragDropEffects.Move;
                    else
                        e.Effect = DragDropEffects.Copy;
                }
            }
            catch (RemotingException)
            {
            }
            catch (ExplorerException ex)
            {
                MessageBoxHelper.ShowError(ex.Message);
            }
        }

        public override void DragOver(NSEDragEventArgs e)
        {
            try
            {
                // Same effect rules as DragEnter but without the connection check, so the effect
                // follows the modifier keys on every DragOver call.
                if (e.Data.Children != null)
                    e.Effect = DragDropEffects.None;
                else if (((e.KeyState & 8) != 0) && ((e.KeyState & 4) != 0))
                    e.Effect = DragDropEffects.Link;
                else if ((e.KeyState & 4) != 0)
                    e.Effect = DragDropEffects.Move;
                else
                    e.Effect = DragDropEffects.Copy;
            }
            catch (RemotingException)
            {
            }
            catch (ExplorerException ex)
            {
                MessageBoxHelper.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// SizeStrFromLength
        /// </summary>
        public static string SizeStrFromLength(long length)
        {
            // Each step divides by 1024 with integer truncation, so 1536 gives "1 K" and 5,000,000
            // gives 4882 and then "4 M", each followed by the localized suffix. Values of a
            // terabyte or more stay in G, e.g. 2 TiB gives 2048 G.
            string suffix = LocalizedString.Get("Size.Byte");
            if (length > 0)
            {
                if (length < 1024)
                    return length.ToString() + " " + suffix;

                length = length / 1024;
                if (length < 1024)
                    return length.ToString() + " K" + suffix;

                length = length / 1024;
                if (length < 1024)
                    return length.ToString() + " M" + suffix;

                length = length / 1024;
                return length.ToString() + " G" + suffix;
            }
            // Zero and negative lengths return this fixed text, which is not localized.
            return "0 bytes";
        }

        public override object GetColumnValue(ShellColumn column)
        {
            // Returned as is when the document is null, the column is unknown, or an exception is
            // thrown before a case assigns a value.
            object result = string.Empty;

            try
            {
                // Loaded once here for the null check and the first cases; the later cases read
                // RemoteDocument again.
                IRemoteDocument doc = this.RemoteDocument;

                if (doc == null)
                    return result;

                switch (column.PropertyIdentifier)
                {
                    case ColumnIndexMapping.Name:
                        result = doc.Name;
                        // The "(*)" prefix marks a checked-out document in the Name column;
                        // GetDisplayName uses a bare "*" instead.
                        if (doc.IsCheckedOut)
                            result = "(*)" + result;
                        break;

                    case ColumnIndexMapping.CreationDate:
                        // Dates are returned as DateTime objects converted to local time, so
                        // CompareTo compares them as dates, not as text.
                        result = doc.DateCreate.ToLocalTime();
                        break;

                    case ColumnIndexMapping.ModificationDate:
                        result = this.RemoteDocument.DateUpdate.ToLocalTime();
                        break;

                    case ColumnIndexMapping.Updator:
                        // The modifier id is resolved to a peer name; an unknown peer gives an
                        // empty cell.
                        IRemotePeer tmpPeer = PeerService.GetPeerById(this.RemoteDocument.ModifierId);
                        if (tmpPeer != null)
                            result = tmpPeer.Name;
                        else
                            result = string.Empty;
                        break;

                    case ColumnIndexMapping.State:
                        result = this.RemoteDocument.GlobalProgress;
                        break;

                    case ColumnIndexMapping.Size:
                        // Formatted by SizeStrFromLength, so this cell holds a string, not a
                        // number.
                        result = SizeStrFromLength(this.RemoteDocument.Size);
                        break;

                    case ColumnIndexMapping.Version:
                        result = this.RemoteDocument.Version;
                        break;

                    case ColumnIndexMapping.Id:
                        // The Guid itself is returned, not its string form.
                        result = this.Id;
                        break;

                    default:
                        result = string.Empty;
                        break;
                }
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                // Unexpected errors are shown to the user, and whatever result was built so far is
                // still returned.
                MessageBoxHelper.ShowError(ex);
            }

            return result;
        }

        public override string GetInfoTip()
        {
            string strInfoTip = string.Empty;
            try{               
                // An empty tooltip is returned when the document is null or the remote call fails.
                if (this.RemoteDocument != null)
                    strInfoTip = this.RemoteDocument.ToolTips;
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
            return strInfoTip;
        }

        /// <summary>
        /// GetIcons
        /// </summary>
        public override void GetIcons(GetIconsEventArgs e)
        {
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    // Both base images come from the extension of the document name, so documents
                    // of one type share a base icon before any overlay.
                    System.Drawing.Image imgLarge = ImageHelper.GetIconOfFileExt(this.RemoteDocument.Name, ImageHelper.IconSize.Large).ToBitmap();
                    System.Drawing.Image imgSmall = ImageHelper.GetIconOfFileExt(this.RemoteDocument.Name, ImageHelper.IconSize.Small).ToBitmap();

                    // The overlay type decides the badge: invisible draws none, each listed state
                    // maps to its own .ico file, and any unlisted state keeps the pencil.ico
                    // default, the same file that UpToDate uses.
                    SEInterfaces.Remotable.OverlayDocumentType FLAG = this.RemoteDocument.IconOverlayType;
                    switch (FLAG)
                    {
                        case SEInterfaces.Remotable.OverlayDocumentType.invisible:
                            break;

                        default:
                            {
                                String strIconFile = "pencil.ico";
                                switch (FLAG)
                                {
                                    case OverlayDocumentType.wasSynchroDeleted:
                                        strIconFile = "icon.sync_deleted.ico";
                                        break;

                                    case OverlayDocumentType.isSynchroDeleted:
                                        strIconFile = "bullet_delete.ico";
                                        break;

                                    case OverlayDocumentType.synchro:
                                        strIconFile = "synchro.ico";
                                        break;

                                    case OverlayDocumentType.conflictUp:
                                        strIconFile = "conflict_open.ico";
                                        break;

                                    case OverlayDocumentType.comingConflict:
                                        strIconFile = "coming_conflict.ico";
                                        break;

                                    case OverlayDocumentType.UpToDate:
                                        strIconFile = "pencil.ico";
                                        break;

                                    case OverlayDocumentType.conflictDown:
                                        strIconFile = "conflict.ico";
                                        break;

                                    default:
                                        break;
                                }

                                // IconHelper turns the bare file name into a full path; when that
                                // file does not exist the images get no overlay.
                                strIconFile = IconHelper.GetIconPath(strIconFile);

                                if (System.IO.File.Exists(strIconFile))
                                {
                                    System.Drawing.Size iconSizeSmall = new System.Drawing.Size(e.SmallIconSize, e.SmallIconSize);
                                    // The large overlay is always read at 32x32 whatever
                                    // e.LargeIconSize is, while the small one follows
                                    // e.SmallIconSize.
                                    System.Drawing.Size iconSizeLarge = new System.Drawing.Size(32,32);

                                    System.Drawing.Icon icoSmall = new System.Drawing.Icon(strIconFile, iconSizeSmall);
                                    ImageHelper.SetOverlay(imgSmall, icoSmall, iconSizeSmall);

                                    System.Drawing.Icon icoLarge = new System.Drawing.Icon(strIconFile, iconSizeLarge);
                                    ImageHelper.SetOverlay(imgLarge, icoLarge, iconSizeLarge);
                                }
                            }
                            break;
                    }


                    // Both icons are set even when no overlay was applied; while disconnected the
                    // method sets nothing at all.
                    e.HLargeIcon = ImageHelper.MakeIcon(imgLarge, e.LargeIconSize, false);
                    e.HSmallIcon = ImageHelper.MakeIcon(imgSmall, e.SmallIconSize, true);
                }
                catch (RemotingException)
                {
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex);
                }
            }
        }

        /// <summary>
        /// GetIconFileAndIndex
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            if ( remoteHelper.CanRemoteConnect)
            {
                try
                {
                    // Lowercasing makes the extension test case-insensitive, e.g. "Logo.ICO" is
                    // treated as an icon file.
                    string strFileName = this.RemoteDocument.Name.ToLower();
                    string strExt = System.IO.Path.GetExtension(strFileName);

                    if (strExt == ".ico")
                    {
                        //The icon file
                        string strIconFilePath = this.RemoteDocument.FullPath;
                        // An icon document is its own icon source, so SaveOnFS creates the local
                        // copy at FullPath when it is absent, before the shell is pointed at that
                        // path.
                        if (!System.IO.File.Exists(strIconFilePath))
                        {
                            DocumentService.SaveOnFS(this.Id);
                        }
                        e.IconFile = strIconFilePath;
                        e.IconExtractMode = IconExtractMode.IfContainedInTheIconFile;
                    }
                    else
                    {
                        //General case  : ///////////////////////////////////
                        e.IconExtractMode = IconExtractMode.Standard;
                        // Other documents pass "document" plus the extension, e.g. "Report.PDF"
                        // gives "document.pdf", with the overlay type's enum value as the icon
                        // index.
                        e.IconFile = "document" + strExt;
                        e.IconIndex = (int)(this.RemoteDocument.IconOverlayType);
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
        }
        public override string GetDisplayName()
        {
            string strName;
            try
            {
                // A checked-out document shows a leading "*"; any exception, remote or not, leaves
                // an empty name.
                strName = this.RemoteDocument.Name;
                if (this.RemoteDocument.IsCheckedOut)
                    strName = "*" + strName;
            }
            catch
            {
                strName = string.Empty;
            }
            return strName;
        }

        public override void Serialize(System.IO.BinaryWriter writer)
        {
            // Written as the Type as an int followed by the id's string form, and a reader has to
            // take them back in that order. SEDocumentCheckedOut writes a different leading value.
            writer.Write(((int)this.Type));
            writer.Write(this.id.ToString());
        }

        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            // Against folder items this returns 1, which places the document after them in an
            // ascending sort.
            if (otherItem is SEFolder)
                return 1;
            else if (otherItem is SECheckOutDocFolder)
                return 1;
            else if (otherItem is SERecycleBin)
                return -1;
            else
            {
                // Any other item that is not an SEDocument also compares as greater.
                SEDocument otherSEDocument = otherItem as SEDocument;
                if (otherSEDocument != null)
                {
                    // Equal ids compare as equal without fetching any column values.
                    if (this.Id == otherSEDocument.Id)
                        return 0;
                    else
                    {
                        // Both values come from GetColumnValue, so each comparison makes remote
                        // calls for the two documents.
                        object thisValue = this.GetColumnValue(column);
                        object otherValue = otherItem.GetColumnValue(column);
                        try
                        {
                            return System.Collections.Comparer.Default.Compare(thisValue, otherValue);
                        }
                        catch (ArgumentException)
                        {
                            // Comparer throws ArgumentException for values of different types,
                            // e.g. a DateTime on one side and, on the other, the empty string a
                            // failed lookup returned; both are then compared as text.
                            return System.Collections.Comparer.Default.Compare(Convert.ToString(thisValue), Convert.ToString(otherValue));
                        }
                    }
                }
                else
                    return 1;
            }
        }

        public override bool OnChangeName(ChangeNameEventArgs e)
        {
            bool result = false;
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    // Renaming needs the EDIT right. Without it, or when disconnected, the method
                    // returns false and the rename action is not called.
                    var perms = PermissionService.GetPermission(this.Id);
                    if (perms.hasPerm(RightEnum.EDIT))
                    {
                        MenuItemActionExecutor.RenameDocument(e, this);
                        // ReloadDocument is called with this id after the rename action, and true
                        // is returned only if neither call threw.
                        remoteHelper.ReloadDocument(this.Id);
                        result = true;
                    }
                    else
                        result = false;
                }
                catch (RemotingException)
                {
                    result = false;
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex.Message);
                    result = false;
                }
            }
            return result;
        }

        public override FileDescriptor GetFileDescriptor()
        {
            // These defaults describe a placeholder named "Error" with the current time and zero
            // size. They are returned when disconnected, or partly overwritten when a remote read
            // fails.
            FileDescriptor fileDescriptor = new FileDescriptor();
            fileDescriptor.Attributes = System.IO.FileAttributes.Normal;
            fileDescriptor.FileName = "Error";
            fileDescriptor.CreationTime = DateTime.Now;
            fileDescriptor.LastAccessTime = DateTime.Now;
            fileDescriptor.LastWriteTime = DateTime.Now;
            fileDescriptor.FileSize = 0;

            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    fileDescriptor.FileName = this.RemoteDocument.Name;
                    fileDescriptor.CreationTime = this.RemoteDocument.DateCreate.ToLocalTime();
                    fileDescriptor.LastAccessTime = this.RemoteDocument.DateUpdate.ToLocalTime();
                    // Last access and last write both take the document's update date.
                    fileDescriptor.LastWriteTime = fileDescriptor.LastAccessTime;
                    fileDescriptor.FileSize = this.RemoteDocument.Size;

                    return fileDescriptor;
                }
                catch (RemotingException)
                {
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowError(ex);
                }
            }

            return fileDescriptor;
        }
        #endregion
    }
}
