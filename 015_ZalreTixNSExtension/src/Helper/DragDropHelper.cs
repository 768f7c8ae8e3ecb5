using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalreTix.NSExtension.Nodes;
using ZalreTix.Client.PM;
using ZalreTix.Remote.Dto;
using GalleNia.EZNamespaceExtensions;

namespace ZalreTix.NSExtension.Helper
{
    /// <summary>
    /// Drag and drop for one node: files dropped from outside go into a folder or group (as new
    /// files) or onto a document (as its new version); items dragged inside the extension move to
    /// the folder or group they are dropped on; dragged documents and releases carry their files.
    /// </summary>
    internal class DragDropHelper
    {
        // key state bits of a drag
        private const int MK_CONTROL = 0x8;
        private const int MK_ALT = 0x20;
        // marker format of the data the extension's own items carry
        private const string ExtensionFormat = "ZalreTix.NSExtension";

        private readonly NSEItem node;

        public DragDropHelper(NSEItem node)
        {
            this.node = node;
        }

        private IPMObject PMObject
        {
            get { return node is IExNode ? ((IExNode)node).PMObject : null; }
        }

        /// <summary>
        /// The folder that receives the drop: the node's folder, or a group's root folder.
        /// </summary>
        private PMFolder TargetFolder
        {
            get
            {
                IPMObject target = PMObject;
                if (target is PMGroup)
                    return ((PMGroup)target).GroupContent.RootFolder;
                return target as PMFolder;
            }
        }

        public void DragEnter(NSEDragEventArgs e)
        {
            e.Effect = Effect(e.KeyState);
        }

        public void DragOver(NSEDragEventArgs e)
        {
            e.Effect = Effect(e.KeyState);
        }

        /// <summary>
        /// Ctrl+Alt gives a link, Alt alone a move, anything else a copy.
        /// </summary>
        private static DragDropEffects Effect(int keyState)
        {
            if ((keyState & MK_CONTROL) != 0 && (keyState & MK_ALT) != 0)
                return DragDropEffects.Link;
            if ((keyState & MK_ALT) != 0)
                return DragDropEffects.Move;
            return DragDropEffects.Copy;
        }

        /// <summary>
        /// The files of the dragged documents and releases.
        /// </summary>
        public void GetDataObject(GetDataObjectEventArgs e)
        {
            try
            {
                List<string> files = new List<string>();
                foreach (IPMObject pmObject in MenuHelper.Convert(e.Children))
                {
                    if ((pmObject is PMDocument || pmObject is PMRelease) && !string.IsNullOrEmpty(pmObject.FullPath))
                        files.Add(pmObject.FullPath);
                }
                e.DataObject.SetData(ExtensionFormat, "1");
                if (files.Count > 0)
                {
                    e.DataObject.PreferredDropEffect = DragDropEffects.Move;
                    e.DataObject.SetData(DataFormats.FileDrop, files.ToArray());
                }
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }

        public void DragDrop(NSEDragEventArgs e)
        {
            try
            {
                PMFolder folder = TargetFolder;
                if (e.Data.GetDataPresent(ExtensionFormat))
                {
                    // items of the extension: moved into the folder they are dropped on
                    List<IPMObject> items = MenuHelper.Convert(e.Data.Children);
                    if (folder != null && items.Count > 0)
                    {
                        List<Guid> guids = new List<Guid>();
                        foreach (IPMObject item in items)
                            guids.Add(item.Id);
                        PMFolder.MoveItems(guids, (XFolder)folder.Object, items[0].GroupId);
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
                    if (paths != null && paths.Length > 0)
                    {
                        if (folder != null)
                            PMFolder.AddFilesAndFolders(folder, paths);
                        else if (PMObject is PMDocument)
                            PMDocument.AddFilesAsNewVersion((PMDocument)PMObject, paths);
                    }
                }
                e.Data.PerformedDropEffect = e.Effect;
            }
            catch (Exception ex)
            {
                NLogger.Log(ex);
            }
        }
    }
}
