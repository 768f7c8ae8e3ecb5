using System;
using System.Collections.Generic;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.FolderService
{
    /// <summary>
    /// Which user interface an operation came from: the main window or the Explorer extension.
    /// The main window's events (SEUI, what the services' events carry by default) are
    /// RightLogic's, which takes them as Undefined.
    /// </summary>
    public enum UISource
    {
        Undefined = 0,
        SEUI = Undefined, Right = SEUI, SOURCE_LIST = SEUI, SendExplorer = SEUI,
        Explorer = 2, ExplorerShell = Explorer
    }

    /// <summary>
    /// Where a view must refresh after a move or a delete: the contents, or the bin.
    /// </summary>
    public enum EnumRefreshWhere
    {
        SourceFromDelete = 0, DestFromMove = SourceFromDelete, CONTENTS = SourceFromDelete,
        DestFromDelete = 1, CONTENTS_IN_BIN = DestFromDelete
    }

    /// <summary>
    /// Title of a progress bar: waiting for, or progress of, a move, delete, undelete or purge.
    /// </summary>
    public enum ProgressBarTitle
    {
        WaitMove, ProgressMove, Deplacement = ProgressMove,
        WaitDelete, ProgressDelete, Suppression = ProgressDelete,
        WaitUndelete, ProgressUndelete, Restauration = ProgressUndelete,
        ProgressPurge, Destruction = ProgressPurge,
        WaitEmptyBin
    }

    public delegate void CreateProgressBarCallBack(object sender, ProgressBarPopArgs e);
    public delegate void FolderCreatedOrModifiedHandler(Exception e, bool local, IGroup g, IFolder parent, IPeer ac, IFolder f);
    public delegate void FolderDataChangedHandler(Exception e, bool local, IGroup g, IFolder f, string oldName);
    public delegate void FolderDeletedHandler(Exception e, bool local, IGroup g, IFolder f, IPeer ac);
    public delegate void FolderUndeletedHandler(Exception e, bool local, IGroup g, IFolder f, IPeer ac);
    public delegate void FolderFolderMovedToHandler(Exception e, bool local, IGroup g, IFolder from, IFolder to, IFolder child, IPeer ac);
    public delegate void FolderFolderRemovedHandler(Exception e, bool local, IGroup g, IFolder parent, IFolder child, IPeer ac);
    public delegate void FolderDocumentRemovedHandler(Exception e, bool local, IGroup g, IFolder parent, Com.EltaNex.Common.DocumentService.IDocument child, IPeer ac);
    public delegate void FolderDeleteListHandler(IGroup group, IFolder parentFolder);
    public delegate void FolderMoveListHandler(IGroup group, IFolder sourceFolder, IFolder destinationFolder, IList<IFSObject> movedObjects);
}
