/*
 * Represents a folder inside the recycle bin as a namespace-extension node backed by a PMFolder.
 * Its validity, attributes and overlay icon depend on two things: whether the server connection is
 * open and whether the folder is marked deleted. Listing its children is handed to the shared
 * Deserializer. Deleting asks the folder to run the permanent-delete verb on the selected
 * children.
 */
namespace ZalreTix.NSExtension.Nodes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using ZalreTix.Client.PM;
    using ZalreTix.NSExtension.Helper;
    using ZalreTix.NSExtension.Helper.Cache;
    using ZalreTix.NSExtension.Helper.Icon;

    using GalleNia.EZNamespaceExtensions;

    internal class ExTrashFolder : ExFolderNode
    {
        public ExTrashFolder(PMFolder pmFolder)
            : base(pmFolder)
        {
        }

        /// <summary>
        /// A deleted folder stays valid even when offline. Otherwise the node is valid only while
        /// connected and while the trash cache still holds its Id. Any exception counts as invalid.
        /// </summary>
        public override bool IsValid()
        {
            try
            {
                return PMObject.IsDeleted
                        ||
                       (ExplorerSrv.Instance.ConnectionOpened
                        && PMZalreTix.Root.GetChachedPMTrashFolder(Id) != null);
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
                return false;
            }
        }

        public override NSEItemAttributes GetAttributes(NSEItemAttributes requested)
        {
            // With no connection the node reports no attributes at all (zero), not a reduced set.
            if (ExplorerSrv.Instance.ConnectionOpened == false)
            {
                return 0;
            }
            
            try
            {
                var result = base.GetAttributes(requested);

                // A deleted trash folder cannot be opened or expanded, so both flags are cleared
                // from the base result. Other requested flags pass through unchanged.
                if (PMObject.IsDeleted)
                {
                    result &= ~NSEItemAttributes.Browsable;
                    result &= ~NSEItemAttributes.HasSubFolder;
                }

                return result;
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
                // On failure the node falls back to a bare folder attribute rather than zero, so
                // it still shows as a folder.
                return NSEItemAttributes.Folder;
            }
        }
        public override bool OnDelete(ExecuteMenuitemsEventArgs e)
        {
            try
            {
                var children = MenuHelper.Convert(e.Children);

                // The whole selection goes to the server in one call through the multivalued verb.
                // Errors are logged and shown to the user, and false is returned.
                PMObject.ExecuteVerb(PMMenuVerb.DeletePermamentlyMultivaluedVerb, children, null);

                return true;
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
                PMZalreTix.Root.PromptFactory.ShowError(ex, false);
                return false;
            }
        }

        public override SEItemNodeType NodeType
        {
            get
            {
                return SEItemNodeType.TrashFolderType;
            }
        }

        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            if (this.Deserializer != null)
            {
                return this.Deserializer.GetChildren((PMTrashFolder)this.PMObject, e);
            }
            // Without a deserializer the folder simply shows as empty.
            return new ArrayList();
        }
        public override void GetOverlayIcon(GetOverlayIconEventArgs e)
        {
            try
            {
                // The overlay is set only when connected and the folder is deleted. Remoting
                // failures are ignored without logging; other errors are logged.
                if (ExplorerSrv.Instance.ConnectionOpened == true
                    && PMObject.IsDeleted)
                {
                    e.OverlayIconType = OverlayIconType.File;
                    var imagefile = IconHelper.GetIconPath("bullet_delete.ico");
                    e.IconFile = IconHelper.GetIconPath(imagefile);
                }
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }
    }
}
