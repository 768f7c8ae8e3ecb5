using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using ZalreTixWinExplorer.Helper;
using ZalreTixWinExplorer.Helper.Forms;
using ZalreTixWinExplorer.Helper.Column;
using ZalreTixWinExplorer.Helper.Icon;
using GalleNia.EZNamespaceExtensions;
using GalleNia.EZShellExtensions20;
using GalleNia.EZShellExtensions20.ListView;
using SEInterfaces.Remotable;
using Com.EltaNex.Common.Localization;
using ZalreTixWinExplorer.Helper.CommonImp;

namespace ZalreTixWinExplorer
{
    /// <summary>
    /// Class wrapping the SEHistory namespace extensions
    /// </summary>
    public class SEHistory : SEFolderNode, SEItemInterface
    {
        #region Private fields

        /// <summary>
        /// Set only by GetChildren, so it stays false until the children have been listed at least
        /// once.
        /// </summary>
        private Guid id;
        private bool hasManyReleases = false;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the history ID
        /// </summary>
        public override Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets the remote document
        /// </summary>
        public IRemoteDocument RemoteDocument
        {
            get
            {
                // Each read fetches the document again by Id; callers that read this more than
                // once make one service call per read. A null result means the document is gone.
                return DocumentService.LoadDocumentById(Id);
            }
        }

        /// <summary>
        /// Gets the item type
        /// </summary>
        public override ItemType Type
        {
            get
            {
                return ItemType.History;
            }
        }

        /// <summary>
        /// Indicates if history has more than one release
        /// </summary>
        public bool HasManyReleases
        {
            get
            {
                return hasManyReleases;
            }
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="documentId">the ID of the history</param>
        public SEHistory(Guid documentId) : base(true)
        {
            this.id = documentId;
        }

        /// <summary>
        /// Gets the enumeration of columns to display
        /// </summary>
        /// <returns>column indexes to display</returns>
        public override ShellColumn[] GetColumns()
        {
            return SEShellColumnBuilder.Get().HistoryColumns;
        }

        /// <summary>
        /// Gets the value of the requested column
        /// </summary>
        /// <param name="column">the requested column</param>
        /// <returns>the column's value</returns>
        public override object GetColumnValue(ShellColumn column)
        {
            // An empty string is returned when the document is gone, when the remote side can't be
            // reached, or for any column other than 10.
            object result = string.Empty;

            //history remover (might have been deleted)
            if (RemoteDocument == null)
                return result;

            if (remoteHelper.CanRemoteConnect)
            {
                switch (column.PropertyIdentifier)
                {
                    // Column 10 shows the same "/"-prefixed label that GetDisplayName returns.
                    case 10:
                        result = "/" + LocalizedString.Get("Label.history_of", RemoteDocument.Name);
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Compares two items by comparing the selected column's value
        /// Always put group on top
        /// </summary>
        /// <param name="otherItem"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            // Returning 1 for a folder sorts this history after folders, and returning -1 for any
            // other kind sorts it before them, whatever column is chosen.
            if (otherItem is SEFolder)
                return 1;
            else if (otherItem is SEHistory)
	        {
                // Equal Ids compare as 0 before any column value is fetched, which avoids remote
                // lookups when an item is compared with itself.
                if (this.Id == ((SEHistory)otherItem).Id)
                    return 0;
		        // Comparer.Default compares the column values themselves, so two string labels are
		        // ordered as text.
		        return Comparer.Default.Compare(this.GetColumnValue(column), otherItem.GetColumnValue(column));
	        }
            else
	        {
		        return -1;
	        }
        }

        /// <summary>
        /// Overriden to perform a cleanup operation
        /// </summary>
        public override void OnViewDestroyed()
        {
	        base.OnViewDestroyed();
            // Runs after the base cleanup so this node is dropped from the remote helper only once
            // its view is gone.
            remoteHelper.Delete(this);
        }

        /// <summary>
        /// Gets the icon file and index to use for this history
        /// </summary>
        /// <param name="e">event interaction</param>
        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            // A RemotingException is swallowed and the icon fields are left unset, so a lost
            // connection doesn't raise a message box for every icon request.
            try
            {
                // Names of files used for Icon generation can be almost anything, as long as they end with a well known
                // file extension. Use absolute path such that our customized icon DLL can take care of the rest.
                IRemoteDocument document = RemoteDocument;
                if (document == null)
                    return;
                e.IconFile = IconHelper.CreateFakeFileForIcon(document.Name);

                // named icons are perfect candidates for this particular perusal. This are
                // kept cached and updated accordingly.
                e.IconExtractMode = IconExtractMode.NamedIcons;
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
        /// Gets the attributes of this history
        /// </summary>
        /// <param name="requested">requested attributes</param>
        /// <returns>item attributes</returns>
        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            NSEItemAttributes result = base.GetAttributes(requested);
            // Stream makes the shell treat this node as a stream item, matching the Streams filter
            // used in GetChildren. HasPropertySheet enables the Properties entry.
            result |= NSEItemAttributes.Stream | NSEItemAttributes.HasPropertySheet;

            return result;
        }

        /// <summary>
        /// Gets the display name of this history
        /// </summary>
        /// <returns>display name</returns>
        public override string GetDisplayName()
        {
            string displayName = string.Empty;

            if (remoteHelper.CanRemoteConnect)
            {
                // Any failure here, including a null document, yields an empty name instead of an
                // exception.
                try
                {
                    displayName = "/" + LocalizedString.Get("Label.history_of", RemoteDocument.Name);
                }
                catch
                {
                    displayName = string.Empty;
                }
            }

            return displayName;
        }

        /// <summary>
        /// Gets the streambytes that represent this history
        /// </summary>
        /// <param name="writer">the stream writer in use</param>
        public override void Serialize(BinaryWriter writer)
        {
            if (remoteHelper.CanRemoteConnect)
            {
                // Format is the int 128 followed by the Id as a string; a reader must take them in
                // that order. Nothing is written when the remote side can't be reached.
                writer.Write(128);
                writer.Write(id.ToString());

            }
        }

        /// <summary>
        /// Called when a menuitem has been executed
        /// </summary>
        /// <param name="e">menuitem interaction</param>
        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            SEFolderCommonImp.OnExecuteMenuItem(e, this);
        }

        /// <summary>
        /// Gets the info tip for this history
        /// </summary>
        /// <returns></returns>
        public override string GetInfoTip()
        {
            string infoTip = string.Empty;
            // A RemotingException leaves the tip empty with no message; any other exception is
            // shown to the user and still returns an empty tip.
            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    if (RemoteDocument != null)
                        infoTip = LocalizedString.Get("Label.history_of", RemoteDocument.Name);
                }
                catch(RemotingException)
                {
                }
                catch(Exception ex)
                {
                    MessageBoxHelper.ShowError(ex);
                }            
            }     
            return infoTip;
        }

        /// <summary>
        /// Gets the children of this history
        /// </summary>
        /// <param name="e">event handler</param>
        /// <returns></returns>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            ArrayList container = new ArrayList();


            try
            {
                // Releases are listed only when the shell asks for stream children; folder-only
                // requests get an empty list.
                if (RemoteDocument != null && (e.ChildrenType & NSEChildTypes.Streams) == NSEChildTypes.Streams)
                {
                    IList<IRemoteRelease> releases = DocumentService.GetReleases(Id);

                    SERelease seRelease;

					foreach (IRemoteRelease release in releases)
					{
						// Deleted releases are never shown as children.
						if (release.IsDelete)
							continue;

						// Find an equivalent release object
						seRelease = remoteHelper.GetExplorerObject(release.Id, ItemType.Release, true) as SERelease;

						// Add it to the child collection
						container.Add(seRelease);
					}
					// Indicates that nr of releases is > 1
					hasManyReleases = (releases.Count > 1);
                }
            }
            catch (RemotingException)
            {
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ex);
            }
            return container;
        }

        /// <summary>
        /// Gets the group this history belongs to
        /// </summary>
        public override IRemoteGroup RemoteGroup
        {
            get
            {
                // Throws if the document has been deleted, because RemoteDocument is then null.
                IRemoteGroup group = GroupService.GetGroupById(RemoteDocument.GroupId);

                return group;                
            }
        }

        #endregion
    }

}
