/*
 * Represents one release of a remote document as a shell item, identified by the release Guid.
 * Each RemoteRelease access looks the release up through the shared SERemoteHelper. RemoteDocument
 * follows the release's DocumentId to its document. Icons combine the document's file-type icon
 * with an overlay chosen by DocumentService.GetReleaseOverlay. Columns and the display name read
 * release fields such as name, progress, size, sequence and lock state.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections;

using GalleNia.EZNamespaceExtensions;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using ZalreTixWinExplorer.Helper.Icon;
using SEInterfaces.Remotable;
using ZalreTixWinExplorer.Helper.Column;
using System.Runtime.Remoting;
using ZalreTixWinExplorer.Helper.Forms;
using System.Drawing;

#endregion

namespace ZalreTixWinExplorer
{
    public class SERelease : SEItemNode
    {
        /// <summary>
        /// One helper shared by every SERelease and set once by the static constructor.
        /// DocumentService and PeerService below return this same object under its service
        /// interfaces.
        /// </summary>
        static readonly SERemoteHelper remoteHelper;

        static SERelease()
        {
            remoteHelper = SERemoteHelper.Get();
        }
        
        private Boolean explorerTransaction = false;
        
        private Guid id;
        private static IRemoteDocumentService DocumentService
        {
            get { return remoteHelper; }
        }
        
        private static IRemotePeerService PeerService
        {
            get { return remoteHelper; }
        }
        
        public IRemoteRelease RemoteRelease
        {
            get {
                // Looked up again on every access, so a single method body may call the helper
                // several times.
                return remoteHelper.GetRemoteFSObject(Id, ItemType.Release) as IRemoteRelease; 
            }
        }
        
        
        /// <summary>
        /// Null when the release cannot be found; otherwise the document loaded by the release's
        /// DocumentId.
        /// </summary>
        public IRemoteDocument RemoteDocument
        {
            get
            {
                if (RemoteRelease != null)
                {
                    return DocumentService.LoadDocumentById(RemoteRelease.DocumentId);
                }
                return null;
            }
        }
        
        public SERelease(Guid releaseId)
        {
            this.id = releaseId;
        }

        public override Guid Id
        {
            get { return id; }
        }

        public override ItemType Type
        {
            get { return ItemType.Release; }
        }

        public Boolean ExplorerTransaction
        {
            get { return explorerTransaction; }
            set { explorerTransaction = value; }
        }

        public override String GetInfoTip()
        {
            String toolTips = String.Empty;
            try
            {
                
                if (remoteHelper.CanRemoteConnect && RemoteRelease != null)
                    toolTips = RemoteRelease.ToolTips;
            }
            
            catch (RemotingException)
            {
            }
            
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
            return toolTips;
        }

        
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // Adds copy and move to whatever the base allows.
            return (base.GetAttributes(requested) |
                NSEItemAttributes.CANCOPY |
                NSEItemAttributes.CANMOVE);
        }

        public override void Serialize(BinaryWriter writer)
        {
            // Writes nothing when offline or when the release no longer resolves. Otherwise it
            // writes an Int32 view-type tag and the release Guid string.
            if (remoteHelper.CanRemoteConnect && RemoteRelease != null)
            {
                writer.Write((Int32)ViewType.RELEASE);
                writer.Write(id.ToString());
            }
        }
        /// <summary>
        /// The icon file name is the release Guid followed by the extension of the release name, so
        /// a release named plan.txt gives the Guid string plus .txt. The icon index is the numeric
        /// value of the overlay type. Nothing is set when offline or when the document is missing.
        /// </summary>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    if (RemoteDocument != null)
                    {
                        String ext = Path.GetExtension(RemoteRelease.Name);
                        e.IconExtractMode = IconExtractMode.EmbededFile;
                        String iconImage;
                        OverlayReleaseType olType = DocumentService.GetReleaseOverlay(Id, out iconImage);

                        e.IconFile = Id + ext;
                        e.IconIndex = (Int32)olType;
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

        /// <summary>
        /// Starts from the base icons, which remain when offline, when the document is missing or
        /// when a remoting call fails. Otherwise it draws the system icon for the document's
        /// extension at large and small sizes. Unless the state is EMPTY_RELEASE, it stamps an
        /// overlay matching the release state on both, and the results become the item's icons.
        /// </summary>
        public override void GetIcons(GetIconsEventArgs e)
        {
            base.GetIcons(e);

            // Nothing more is drawn while offline or when the document is missing.
            String documentName;
            string iconImage;
            OverlayReleaseType olType;
            try
            {
                IRemoteDocument remoteDocument = remoteHelper.CanRemoteConnect ? RemoteDocument : null;
                if (remoteDocument == null)
                    return;
                documentName = remoteDocument.Name;
                // Only RemotingException is caught here; other exceptions from these calls
                // propagate to the caller.
                olType = DocumentService.GetReleaseOverlay(Id, out iconImage);
            }
            catch (RemotingException)
            {
                return;
            }
            Image overlayLargeIconImage = ImageHelper.GetIconOfFileExt(documentName, ImageHelper.IconSize.Large).ToBitmap();
            Image overlaySmallIconImage = ImageHelper.GetIconOfFileExt(documentName, ImageHelper.IconSize.Small).ToBitmap();

            if (olType != OverlayReleaseType.EMPTY_RELEASE)
            {

                String overlayIconFile = String.Empty;
                switch (olType)
                {
                    case OverlayReleaseType.OPEN_CONFLICT: overlayIconFile = "conflict_open.ico"; break;
                    case OverlayReleaseType.UP_TO_DATE: overlayIconFile = "tick.ico"; break;
                    case OverlayReleaseType.SOLVED_CONFLICT: overlayIconFile = "validatedconflict.ico"; break;
                    case OverlayReleaseType.LOCKED_DOC: overlayIconFile = "pencil.ico"; break;
                    case OverlayReleaseType.SOLVED_CONFLICT_WO_NEW: overlayIconFile = "conflict.ico"; break;
                    case OverlayReleaseType.WRONG_SUM: overlayIconFile = "icon.FileSum.ico"; break;
                    case OverlayReleaseType.PENDING_SUM_CONFLICT: overlayIconFile = "sum_conflict.ico"; break;
                    case OverlayReleaseType.QUARANTINED: overlayIconFile = "icon.ReleaseQuarantine.ico"; break;
                    case OverlayReleaseType.COPIED: overlayIconFile = "synchro.ico"; break;
                }
                // An overlay is drawn only if the resolved icon file exists on disk; otherwise the
                // plain file-type icons are used.
                overlayIconFile = IconHelper.GetIconPath(overlayIconFile);
                if (File.Exists(overlayIconFile))
                {
                    Size largeSize = new Size(e.SmallIconSize, e.SmallIconSize);
                    Size smallSize = new Size(32, 32);

                    Icon overlayIcon = new Icon(overlayIconFile, largeSize);
                    ImageHelper.SetOverlay(overlayLargeIconImage, overlayIcon, largeSize);
                    overlayIcon = new Icon(overlayIconFile, smallSize);
                    ImageHelper.SetOverlay(overlaySmallIconImage, overlayIcon, smallSize);
                }
            }
            e.HLargeIcon = ImageHelper.MakeIcon(overlaySmallIconImage, e.LargeIconSize, true);
            e.HSmallIcon = ImageHelper.MakeIcon(overlayLargeIconImage, e.SmallIconSize, true);
        }

        /// <summary>
        /// Identical Ids compare equal. Otherwise releases are ordered by Sequence with the
        /// arguments reversed, so comparing sequence 2 against another's 5 gives a positive result
        /// and places this release after it. Any non-release item gets -1.
        /// </summary>
        public override Int32 CompareTo(NSEItem otherItem, ShellColumn column)
        {
            Int32 retval = -1;
            SERelease otherRelease = otherItem as SERelease;
            if (otherRelease != null)
            {
                if (Id == otherRelease.Id)
                    return 0;
                return Comparer.Default.Compare(otherRelease.RemoteRelease.Sequence, RemoteRelease.Sequence);
            }
            return (retval);
        }
        /// <summary>
        /// Every column defaults to an empty string. That is also what is returned when offline,
        /// when the release does not resolve, or after an exception.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            Object retval = String.Empty;
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    if (RemoteRelease != null)
                    {
                        switch (column.PropertyIdentifier)
                        {
                            case PropertyId.NAME:
                                retval = RemoteRelease.Name;
                                break;
                            case PropertyId.RELEASE_ID:
                                retval = RemoteRelease.Id;
                                break;
                            case PropertyId.RELEASE_PROGRESS:
                                // Progress appears only while the release is incomplete and below
                                // 100, so 42 gives 42%. A complete release leaves the cell empty.
                                if (!RemoteRelease.IsComplete && RemoteRelease.Progress != 100)
                                    retval = RemoteRelease.Progress + "%";
                                break;                            
                            case PropertyId.RELEASE_SIZE:
                                retval = SEDocument.SizeStrFromLength(RemoteRelease.DocumentSize);
                                break;
                            case PropertyId.RELEASE_SEQUENCE:
                                retval = RemoteRelease.Sequence;
                                break;
                            // Identifier 34 yields the creation date in local time, and 30 yields
                            // the author's name when the peer is found. The other numbered
                            // identifiers listed leave the cell empty.
                            case 34:
                                retval = RemoteRelease.DateCreate.ToLocalTime();
                                break;
                            case 30:
                                Guid author = RemoteRelease.AuthorId;
                                IRemotePeer peer = PeerService.GetPeerById(author);
                                if (peer != null)
                                    retval = peer.Name;
                                break;
                            case 31:
                                break;
                            case 32:
                                break;
                            case 33:
                                break;
                            case 35:
                                break;
                            case 37:
                                break;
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
            return retval;
        }

        /// <summary>
        /// A locked release gets a leading asterisk, so report.pdf becomes *report.pdf. Any
        /// exception yields an empty name.
        /// </summary>
        public override String GetDisplayName()
        {
            String retval = String.Empty;
            try
            {
                if (RemoteRelease != null)
                {
                    retval = RemoteRelease.Name;
                    if ((RemoteRelease.Characteristics & Com.EltaNex.Common.CalneDex.FSCharacteristics.IS_LOCKED) == Com.EltaNex.Common.CalneDex.FSCharacteristics.IS_LOCKED)
                        retval = "*" + retval;
                }
            }
            catch (Exception)
            {
                retval = String.Empty;
            }
            return retval;
        }
    }
}
