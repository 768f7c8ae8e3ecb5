/*
 * Represents one release of a document as a non-folder shell item wrapping a PMRelease. File
 * details, column values and icons are read from the release and its XRelease data. Releases sort
 * by sequence number, drags go through a DragDropHelper, and serialization goes through a
 * FolderDeserializer. Icons depend on the Windows major version: from 6 on, the system image list
 * plus a separate overlay file are used. Below 6, GetIcons paints the overlay into bitmaps.
 * Failures are caught and replaced by empty or default values.
 */
using System;
using System.IO;
using System.Collections;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.NSExtension.Helper;
using ZalreTix.Remote.Dto;
using Com.EltaNex.UI;
using GalleNia.EZNamespaceExtensions;
using System.Drawing;
using ZalreTix.NSExtension.Helper.Cache;

namespace ZalreTix.NSExtension.Nodes
{
    class ExReleaseNode : NSEItem, IExNode, ZalreTix.Client.UIAdapters.IUpdatable
    {
        private readonly PMRelease pmRelease;
        private readonly FolderDeserializer deserializer;
        protected DragDropHelper m_drag_drop_helper = null;

        public ExReleaseNode(PMRelease release)
        {
            // Registers this node as the release's item node before creating the helpers bound to
            // it.
            pmRelease = release;
            pmRelease.ItemNode = this;
            m_drag_drop_helper = new DragDropHelper(this);
            deserializer = new FolderDeserializer(this);            
        }

        #region EDC Section

        public Guid Id
        {
            get
            {
                return pmRelease.Id;
            }
        }
        public IPMObject PMObject
        {
            get
            {
                return pmRelease;
            }
        }
        public SEItemNodeType NodeType
        {
            get
            {
                return SEItemNodeType.Release;
            }
        }
        public void UnRegisterEvent()
        {

        }
        #endregion

        #region IUpdatable Members

        public void Update()
        {
        }
        #endregion

        /// <summary>
        /// Two releases sort by Sequence through Comparer.Default, so sequence 0 comes before 2.
        /// Against any other item type, the base comparison decides.
        /// </summary>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            if (otherItem is ExReleaseNode)
            {
                return Comparer.Default.Compare(pmRelease.Sequence, ((ExReleaseNode)otherItem).pmRelease.Sequence);
            }
            return base.CompareTo(otherItem, column);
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
        /// Starts from a fallback descriptor named Error with the current time and size 0. When
        /// connected, it overwrites this with the real name, the size from XRelease, and the
        /// creation date in local time. That date fills the creation, access and write times. If a
        /// step throws, the partly filled descriptor is returned; remoting failures are silent and
        /// others are logged.
        /// </summary>
        public override FileDescriptor GetFileDescriptor()
        {
            FileDescriptor fileDescriptor = new FileDescriptor();
            fileDescriptor.Attributes = FileAttributes.Normal;
            fileDescriptor.FileName = "Error";
            fileDescriptor.CreationTime = DateTime.Now;
            fileDescriptor.LastAccessTime = DateTime.Now;
            fileDescriptor.LastWriteTime = DateTime.Now;
            fileDescriptor.FileSize = 0;
            if (ExplorerSrv.Instance.ConnectionOpened)
            {
                try
                {
                    fileDescriptor.FileName = this.PMObject.RealName;
                    fileDescriptor.CreationTime = this.pmRelease.DateCreate.ToLocalTime();
                    fileDescriptor.LastAccessTime = this.pmRelease.DateCreate.ToLocalTime();
                    fileDescriptor.LastWriteTime = fileDescriptor.LastAccessTime;
                    fileDescriptor.FileSize = ((XRelease)this.pmRelease.Object).Size;
                    return fileDescriptor;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (Exception exception)
                {
                    NLogger.Log(exception);
                }
            }
            return fileDescriptor;
        }

        /// <summary>
        /// The release object is cast to XRelease before the switch, so if that cast fails every
        /// column, even the name, comes back empty.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            object result = string.Empty;
            try
            {
                XRelease xr = (XRelease)this.pmRelease.Object;
                switch (column.PropertyIdentifier)
                {
                    case 10:
                        result = this.pmRelease.RealName;
                        break;
                    case 31:
                        result = xr.DateCreate.ToLocalTime();
                        break;
                    case 34:
                        result = xr.DateUpdate.ToLocalTime();
                        break;
                    case 30:
                        result = xr.AuthorName;                        
                        break;
                    // Size text is formatted by ExDocumentNode.SizeStrFromLength from the XRelease
                    // DocumentSize.
                    case 36:
                        result = ExDocumentNode.SizeStrFromLength(xr.DocumentSize);                        
                        break;
                    // Shown one higher than the stored value, so sequence 0 displays as 1.
                    case 38:
                        result = xr.Sequence + 1;
                        break;
                    // Returns the Guid itself rather than a string.
                    case 39:
                        result = this.Id;                        
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
            catch (Exception e)
            {
                NLogger.Log(e);
            }
            return result;
        }

        /// <summary>
        /// Writes this item in the shared deserializer format.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            if (deserializer != null) deserializer.Serialize(this, writer);
        }

        /// <summary>
        /// Falls back to the base icon when disconnected or on error. Below major version 6, a
        /// table-relative index and file are built from the overlay name, the small system icon
        /// index for the extension, and the release path. From 6 on, the jumbo system image list
        /// index for the extension is used, and overlays come from GetOverlayIcon.
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                {

                    if (System.Environment.OSVersion.Version.Major < 6)
                    {
                        e.IconExtractMode = IconExtractMode.RelativeTable;
                        PMIconInfo i = pmRelease.IconInfo;
                        e.IconIndex = (int)i.OverlayName + Utils.GetSystemIconIndexFromExtension(pmRelease.Extension, GetSystemIconIndexFlags.Small);
                        e.IconFile = i.OverlayName + pmRelease.FullPath;
                    }
                    else
                    {
                        e.IconExtractMode = IconExtractMode.SystemImageListIndex;
                        e.IconIndex = Utils.GetSystemIconIndexFromExtension(pmRelease.Extension, GetSystemIconIndexFlags.Jumbo);
                    }
                }
                else
                    base.GetIconFileAndIndex(e);
            }
            catch (Exception exception)
            {
                NLogger.Log(exception);
                base.GetIconFileAndIndex(e);
            }
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            return AttributExtractor.Get(0, requested, pmRelease);
        }


        /// <summary>
        /// From major version 6, the overlay is an icon file in the explorer directory chosen by
        /// the release's overlay name, and a missing file means no overlay. Older versions keep the
        /// base behaviour because GetIcons paints the overlay there.
        /// </summary>
        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            try
            {
                if (System.Environment.OSVersion.Version.Major >= 6)
                {
                    PMIconInfo i = pmRelease.IconInfo;
                    string overlayFile = Path.Combine(ZalreTixRoot.ExplorerDirectory, ExDocumentNode.GetOverlayFile(i.OverlayName));
                    if (File.Exists(overlayFile))
                    {
                        e.OverlayIconType = OverlayIconType.IconFile;
                        e.IconFile = overlayFile;
                    }
                    else
                        e.OverlayIconType = OverlayIconType.None;
                }
                else
                    base.GetOverlayIcon(e);
            }
            catch (Exception exception)
            {
                NLogger.Log(exception);
                base.GetOverlayIcon(e);
            }
        }

        /// <summary>
        /// Below major version 6, builds large and small bitmaps from the extension's icons and
        /// paints the overlay onto both if its file exists. It then converts them to icons at the
        /// sizes the shell asked for. Newer versions and errors use the base icons.
        /// </summary>
        public override void GetIcons(GetIconsEventArgs e)
        {
            if (System.Environment.OSVersion.Version.Major < 6)
            {
                try
                {
                    Image smallImage;
                    Image largeImage = ImageHelper.GetIconOfFileExt(pmRelease.Extension, ImageHelper.IconSize.Large).ToBitmap();
                    smallImage = ImageHelper.GetIconOfFileExt(pmRelease.Extension, ImageHelper.IconSize.Small).ToBitmap();
                    PMIconInfo i = pmRelease.IconInfo;
                    string overlayFile = Path.Combine(ZalreTixRoot.ExplorerDirectory, ExDocumentNode.GetOverlayFile(i.OverlayName));
                    if (!string.IsNullOrEmpty(overlayFile))
                    {
                        if (File.Exists(overlayFile))
                        {
                            // A small size N gives an N by N overlay, such as 16 by 16. The large
                            // overlay is always 48 by 48 (0x30), whatever LargeIconSize is.
                            Size smallSize = new Size(e.SmallIconSize, e.SmallIconSize);
                            Size largeSize = new Size(0x30, 0x30);
                            Icon smallOverlay = new Icon(overlayFile, smallSize);
                            ImageHelper.SetOverlay(smallImage, smallOverlay, smallSize);
                            Icon largeOverlay = new Icon(overlayFile, largeSize);
                            ImageHelper.SetOverlay(largeImage, largeOverlay, largeSize);
                        }
                    }
                    e.HLargeIcon = ImageHelper.MakeIcon(largeImage, e.LargeIconSize, false);
                    e.HSmallIcon = ImageHelper.MakeIcon(smallImage, e.SmallIconSize, false);
                }
                catch (Exception exception)
                {
                    NLogger.Log(exception);
                    base.GetIcons(e);
                }
            }
            else
                base.GetIcons(e);
        }

        /// <summary>
        /// Shows the object's Name, while the file descriptor and column 10 use RealName. The name
        /// is empty when disconnected or on error.
        /// </summary>
        public override string GetDisplayName()
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                    return this.PMObject.Name;
                return string.Empty;
            }
            catch (Exception e)
            {
                NLogger.Log(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Tip text comes from the model object. Errors are logged and give an empty tip.
        /// </summary>
        public override string GetInfoTip()
        {
            try
            {
                if (ExplorerSrv.Instance.ConnectionOpened)
                    return this.PMObject.InfoTip;
                return string.Empty;
            }
            catch (Exception e)
            {
                NLogger.Log(e);
                return string.Empty;
            }
        }

        void IExNode.NotifyUpdated() { this.NotifyUpdated(); } 

    }
}
