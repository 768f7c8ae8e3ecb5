using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.FolderService
{
    /// <summary>
    /// Creates, finds, moves and deletes folders and their contents (implemented by FolderManager).
    /// </summary>
    public interface IFolderService
    {
        event EventHandler<RefreshElementUIArgs> AddElementUINeeded;
        void AskForSynchronizationFor(List<Guid> fids);
        /// <summary>
        /// Runs in the caller's transaction; the caller owns it and decides whether to commit or
        /// roll back.
        /// </summary>
        IFolder CreateGroupRootFolder(IDbTransaction tr, Guid gid, Guid cid, string n, string d, string p);
        /// <summary>
        /// The folders to work on are keyed by id, each with a string and a Guid; keyProgressBar
        /// picks the progress bar to update.
        /// </summary>
        void DeleteList(Guid gid, Dictionary<Guid, Pair<string, Guid>> Lstfid, Guid cid, int keyProgressBar);
        void DestroyList(Guid gid, Dictionary<Guid, string> lst, CreateProgressBarCallBack callBack, UISource uiSource);
        /// <summary>
        /// The out form also returns the id of the document that was found; the bool form only says
        /// whether one exists.
        /// </summary>
        void DocumentExists(string name, Guid folderId, out Guid documentId);
        bool DocumentExists(string name, Guid folderId);
        event EventHandler<ExceptionEventArg> ExceptionEvent;
        IFolder FindOrCreateFolder(Guid id);
        /// <summary>
        /// Overload that runs inside the caller's open transaction.
        /// </summary>
        IFolder FindOrCreateFolder(IDbTransaction tr, Guid id);
        event FolderCreatedOrModifiedHandler FolderCreatedOrModified;
        event FolderDataChangedHandler FolderDataChanged;
        event FolderDeleteListHandler FolderDeleteList;
        event FolderDeletedHandler FolderDeleted;
        /// <summary>
        /// Shares its delegate type with FolderDeleted, so one handler can serve both events.
        /// </summary>
        event FolderDeletedHandler FolderDestroyed;
        bool FolderExists(string name, Guid parentId);
        void FolderExists(string name, Guid parentId, out Guid folderId);
        event FolderFolderMovedToHandler FolderFolderMoved;
        event FolderMoveListHandler FolderMoveList;
        event FolderUndeletedHandler FolderUndeleted;
        /// <summary>
        /// Takes the same id-keyed dictionary as DeleteList and MoveListTo.
        /// </summary>
        void GetListRight(bool RightEvent, RightEnum r, Dictionary<Guid, Pair<string, Guid>> Lstfid, IPeer ac, UISource uiSource);
        int GetRecursiveSubFoldersCount(Guid fid);
        event EventHandler<RightsEventArgs> LackOfRights;
        IFolder LoadFolderById(Guid id);
        void MoveListTo(Guid gid, Guid destId, Dictionary<Guid, Pair<string, Guid>> Lstfid, Guid cid, int keyProgressBar);
        event EventHandler<ProgressBarAddArgs> ProgressBarAddFile;
        event EventHandler<ProgressBarEndArgs> ProgressBarEnd;
        event EventHandler<ProgressBarPopArgs> ProgressBarNeeded;
        event EventHandler<RefreshElementUIArgs> RemoveElementUINeeded;
        string RootPath { get; set; }
        void UndeleteList(Guid gid, Dictionary<Guid, string> lst, Guid cid, int keyProgressBar);
        /// <summary>
        /// This overload and the next take no progress callback and no UI source, unlike the one
        /// above.
        /// </summary>
        void DestroyList(Guid gid, Dictionary<Guid, string> lst);
        void DestroyList(IList<Guid> items);
    }
}
