/*
 * A folder node for the remote recycle bin of one group id. Its name and Deletion column come from
 * the localized "deleted_node" text, its icon from a system icon in Shell32.dll, and its children
 * from the base class's recycle-folder listing. Other columns fall back to the base folder, but
 * only while the group still loads and the connection is up.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Com.EltaNex.UI;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Localization;
using System.Collections;
using SEInterfaces.Remotable;
using System.Windows.Forms;
using System.Runtime.Remoting;
using ZalreTixWinExplorer.Helper;
using ZalreTixWinExplorer.Helper.Forms;

using GalleNia.EZNamespaceExtensions;
namespace ZalreTixWinExplorer
{
    public class SERecycleBin : SEFolder
    {
        /// <summary>
        /// Kept here as well as passed to the base constructor; RemoteGroup and Id both read this
        /// copy.
        /// </summary>
        readonly Guid id;

        public override IRemoteGroup RemoteGroup
        {
            get
            {
                // Each read asks GroupService for the group again; GetColumnValue uses it only as
                // a null test.
                return GroupService.GetGroupById(id);
            }
        }

        public override Guid Id
        {
            get {return id;}
        }
        public override bool IsValid()
        {
            return remoteHelper.CanRemoteConnect;
        }

        public override ItemType Type
        {
            get { return ItemType.RecycleBin; }
        }

        public SERecycleBin(Guid id)
            : base(id, ItemType.RecycleBin)
        {
            this.id = id;
        }

        public override int CompareTo(NSEItem otherItem, ShellColumn column)
        {
            // Any two recycle bins compare equal; against everything else the bin compares as
            // greater.
            if (otherItem is SERecycleBin)
                return 0;
            else
                return 1;
        }

        public override object GetColumnValue(ShellColumn column)
        {
            object result = string.Empty;

            // A group that no longer loads gives an empty cell, and so does a lost connection.
            if (this.RemoteGroup == null)
                return result;

            if (remoteHelper.CanRemoteConnect)
            {
                if (column.PropertyIdentifier == ColumnIndexMapping.Deletion)
                    result = LocalizedString.Get("deleted_node");
                else
                    result = base.GetColumnValue(column);
            }

            return result;
        }

        public override void GetIconFileAndIndex(GetIconFileAndIndexEventArgs e)
        {
            e.IconExtractMode = IconExtractMode.IfContainedInTheIconFile;
            // The icon is taken by index from the system Shell32.dll, not from a file of this
            // program.
            e.IconFile = Path.Combine(Environment.SystemDirectory, "Shell32.dll");
            int IconIndex = (int)ImageHelper.SystemIconType.DeletedFolder;// -32
            e.IconIndex = IconIndex;
        }

        public override IEnumerable GetChildren(GetChildrenEventArgs e)
        {
            return GetChildrenForRecyclelFolder(e);
        }

        public override string GetDisplayName()
        {
            string strName;
            try
            {
                strName = LocalizedString.Get("deleted_node");
            }
            catch (RemotingException)
            {
                strName = string.Empty;
            }
            catch (Exception ex)
            {
                // Only non-remoting errors reach the user, with their full text; in both cases the
                // name falls back to empty.
                MessageBoxHelper.ShowError(string.Format("Normal Error : {0}", ex));
                strName = string.Empty;
            }
            return strName;
        }
    }
}
