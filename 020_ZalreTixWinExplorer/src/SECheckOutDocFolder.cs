/*
 * Shows a virtual shell folder that lists the documents checked out under a parent item, which is
 * identified by that parent's Guid. GetChildren asks DocumentService for the checked-out
 * documents. It turns each live one into an SEDocumentCheckedOut explorer object through
 * remoteHelper and drops deleted ones from remoteHelper's objects. Menu display and execution go
 * to SEFolderCommonImp, with this folder passed in. The folder has no remote group, and one
 * localized name serves both as its display name and as its name column.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using GalleNia.EZNamespaceExtensions;
using Path = System.IO.Path;
using Environment = System.Environment;
using BinaryWriter = System.IO.BinaryWriter;
using RemotingException = System.Runtime.Remoting.RemotingException;
using ZalreTixWinExplorer.Helper.Column;
using Com.EltaNex.Common.Localization;
using SEInterfaces.Remotable;
using ZalreTixWinExplorer.Helper.Forms;
using ZalreTixWinExplorer.Helper.CommonImp;


namespace ZalreTixWinExplorer
{
    public class SECheckOutDocFolder : SEFolderNode, SEItemInterface
    {
        /// <summary>
        /// Guid of the item this folder belongs to. It is reused as this folder's own Id and as the
        /// key for the checked-out document lookup.
        /// </summary>
        private Guid parentId;
        private readonly String name = LocalizedString.Get("SECheckOutDocFolder");

        public SECheckOutDocFolder(Guid parentId)
        {
            this.parentId = parentId;
        }

        public override IRemoteGroup RemoteGroup
        {
            get
            {
                return null;
            }
        }

        public override Guid Id
        {
            get
            {
                return parentId;
            }
        }

        public override ItemType Type
        {
            get
            {
                return ItemType.CheckOutFolder;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            // Writes nothing while offline. Otherwise it writes an Int32 view-type tag followed by
            // the parent Guid as a string.
            if (remoteHelper.CanRemoteConnect)
            {
                writer.Write((Int32)ViewType.CHECK_OUT_FOLDER);
                writer.Write(parentId.ToString());
            }
        }

        /// <summary>
        /// Any two check-out folders compare equal and every other item gets -1. SEGroup.CompareTo
        /// returns 1 for the reverse pairing, so the two orderings agree.
        /// </summary>
        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            if (otherItem is SECheckOutDocFolder)
                return 0;

            return -1;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            e.IconExtractMode = IconExtractMode.SystemFile;
            e.IconFile = Path.Combine(Environment.SystemDirectory, "Shell32.dll");
            e.IconIndex = -5;
        }

        public override ShellColumn[] GetColumns()
        {
            return SEShellColumnBuilder.Get().FolderFileColumns;
        }

        /// <summary>
        /// Only the name column has a value; every other column gets an empty string.
        /// </summary>
        public override object GetColumnValue(ShellColumn column)
        {
            Object retval = String.Empty;
            switch (column.PropertyIdentifier)
            {
                case PropertyId.NAME:
                    retval = name;
                    break;                
            }
            return retval;
        }

        public override String GetDisplayName()
        {
            return name;
        }

        public override void GetMenuItems(GetMenuitemsEventArgs e)
        {
            SEFolderCommonImp.GetMenuItems(e, this);
        }

        public override void OnExecuteMenuItem(ExecuteMenuitemsEventArgs e)
        {
            SEFolderCommonImp.OnExecuteMenuItem(e, this);
        }

        public IList<IRemoteDocument> GetCheckOuFiles()
        {
            return DocumentService.FindCheckedOutDoc(parentId);
        }

        /// <summary>
        /// Only non-folder children are produced, so a folders-only request yields an empty list,
        /// as does being offline. A RemotingException is swallowed and other exceptions are shown.
        /// In both cases the list keeps whatever was added before the failure.
        /// </summary>
        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            ArrayList retval = new ArrayList();

            if (remoteHelper.CanRemoteConnect)
            {
                try
                {
                    if ((e.ChildrenType & ShellObjectType.NonFolder) == ShellObjectType.NonFolder)
                    {

                        IList<IRemoteDocument> docs = GetCheckOuFiles();
                        foreach (IRemoteDocument doc in docs)
                        {
                            if (!doc.IsDeleted)
                            {
                                SEDocumentCheckedOut subDoc = remoteHelper.GetExplorerObject(doc.Id, ItemType.DocumentCheckedOut, true) as SEDocumentCheckedOut;
                                retval.Add(subDoc);
                            }
                            else
                            {
                                // Deleted documents are left out of the listing, and their
                                // explorer object is removed from remoteHelper.
                                remoteHelper.RemoveExplorerObject(doc.Id, ItemType.DocumentCheckedOut);
                            }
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
    }
}
