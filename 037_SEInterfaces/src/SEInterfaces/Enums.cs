using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.ToolBox;

namespace SEInterfaces
{
    #region Delegates

    /// <summary>
    /// when release data are really available
    /// </summary>
    /// <param name="e"></param>
    /// <param name="d"></param>
    /// <param name="rid"></param>
    public delegate void DocumentTransfertDataArrivedHandler(Exception e,
                                                                   IDocument d, Guid rid);
    /// <summary>
    /// when a document has been modified or created
    /// </summary>
    /// <param name="e"></param>
    /// <param name="p"></param>
    /// <param name="ac"></param>
    /// <param name="d"></param>
    public delegate void DocumentCreatedOrModifiedHandler(Exception e,
                                                                bool local,
                                                                IGroup g,
                                                                IFolder p,
                                                                IPeer ac,
                                                                IDocument d);
    /// <summary>
    /// oldName gives the name before the change so listeners can follow a rename.
    /// </summary>
    public delegate void DocumentDataChangedHandler(Exception e,
                                                                bool local,
                                                                IGroup g,
                                                                IFolder f,
                                                                IDocument d,
                                                                string oldName);

    /// <summary>
    /// from is the folder left and parent the folder entered; ac is the peer who moved it.
    /// </summary>
    public delegate void DocumentMovedToHandler(Exception e,
                                                                bool local,
                                                                IGroup g,
                                                                IFolder from,
                                                                IFolder parent,
                                                                IDocument child,
                                                                IPeer ac);
    /// <summary>
    /// when add (files) to a document
    /// </summary>
    /// <param name="e"></param>
    /// <param name="local"></param>
    /// <param name="d"></param>
    public delegate void DocumentContentAddedHandler(Exception e,
                                                                bool local,
                                                                IDocument d);
    /// <summary>
    /// when a document has been checked out
    /// </summary>
    /// <param name="e"></param>
    /// <param name="d"></param>
    /// <param name="p"></param>
    /// <param name="memo"></param>
    /// <param name="release"></param>
    public delegate void DocumentCheckedOutHandler(Exception e,
                                                                bool local,
                                                                IGroup g,
                                                                IDocument d,
                                                                IPeer p,
                                                                string memo,
                                                                IRelease release);
    /// <summary>
    /// When a checked out document has been cancelled
    /// </summary>
    /// <param name="e"></param>
    /// <param name="d"></param>
    /// <param name="p"></param>
    public delegate void DocumentCheckOutCancelledHandler(Exception e,
                                                                bool local,
                                                                IGroup g,
                                                                IDocument d,
                                                                IPeer p);
    /// <summary>
    /// when a document has been checked-in with a Release
    /// </summary>
    /// <param name="e"></param>
    /// <param name="d"></param>
    /// <param name="p"></param>
    /// <param name="r"></param>
    /// <param name="comment"></param>
    /// <param name="prevReleaseId"></param>
    public delegate void DocumentCheckedInHandler(Exception e,
                                                                bool local,
                                                                IDocument d,
                                                                IPeer p,
                                                                IRelease r,
                                                                string comment,
                                                                Guid prevReleaseId);
    /// <summary>
    /// when conflict have been found while a Check-in
    /// </summary>
    /// <param name="e"></param>
    /// <param name="d"></param>
    /// <param name="r"></param>
    /// <param name="cl"></param>
    public delegate void DocumentConflictsFoundHandler(Exception e,
                                                                bool local,
                                                                IDocument d,
                                                                IRelease r,
                                                                List<IRelease> cl);
    /// <summary>
    /// cl holds the conflicting releases as an untyped list.
    /// </summary>
    public delegate void DocumentValidationConflictsFoundHandler(Exception e,
                                                                bool local,
                                                                IDocument d,
                                                                IRelease r,
                                                                IList cl);
    /// <summary>
    /// when a document has been deleted
    /// </summary>
    /// <param name="e"></param>
    /// <param name="d"></param>
    public delegate void DocumentDeletedHandler(Exception e,
                                                    bool local,
                                                    IGroup g,
                                                    IDocument d,
                                                    IPeer p);
    /// <summary>
    /// when a document has been undeleted
    /// </summary>
    /// <param name="e"></param>
    /// <param name="f"></param>
    public delegate void DocumentUndeletedHandler(Exception e, bool local, IGroup g, IDocument f, IPeer ac);
    /// <summary>
    /// when a release has been deleted
    /// </summary>
    /// <param name="e"></param>
    /// <param name="r"></param>
    public delegate void ReleaseDeletedHandler(Exception e, IRelease r);
    #endregion

    #region EnumsStructs
    /// <summary>
    /// Flags values; a group may carry several states at once.
    /// </summary>
    [Flags]
    public enum GroupCharacteristic
    {
        /// <summary>
        /// No state set.
        /// </summary>
        None = 0,
        /// <summary>
        /// A join was refused.
        /// </summary>
        JoinRefused = 1,
        /// <summary>
        /// A join was accepted.
        /// </summary>
        JoinAccepted = 2,
        /// <summary>
        /// The peer left the group.
        /// </summary>
        Left = 4,
        /// <summary>
        /// Membership was revoked.
        /// </summary>
        Revoked = 8,
        /// <summary>
        /// The group is deleted.
        /// </summary>
        Deleted = 0x10,
        /// <summary>
        /// The group was refused.
        /// </summary>
        Refused = 0x20,
        /// <summary>
        /// A moderator refused.
        /// </summary>
        ModeratorRefused = 0x40,
        // names the callers of the other generation use
        DELETED = Deleted,
        LEFT = Left,
        REVOKED = Revoked,
        AllowedPullMessage = 0x80,
        AutoJoin = 0x100,
        Completed = 0x200,
        FileDownloadForDocsBegun = 0x400,
        GroupDeleting = 0x800,
        GroupRefreshing = 0x1000,
        LOCAL = 0x2000,
        MergeError = 0x4000,
        NOT_JOINED = 0x8000,
        NotifyDeleted = 0x10000,
        Private = 0x20000,
        REGISTERED = 0x40000,
        REGISTRATION_CANCELED = 0x80000,
        Ready = 0x100000,
        ResendRequest = 0x200000,
        UNREGISTERED = 0x400000,
        WaitingData = 0x800000,
        NORMAL = 0x1000000
    }

    /// <summary>
    /// Flags values; a peer may carry several accreditation states at once.
    /// </summary>
    [Flags]
    /// <summary>
    /// don't work : Peer first Accreditation
    /// </summary>
    public enum PeerCharacteristic
    {
        /// <summary>
        /// No state set.
        /// </summary>
        None = 0,
        /// <summary>
        /// The peer was accepted.
        /// </summary>
        Accepted = 1,
        /// <summary>
        /// An accreditation request is pending.
        /// </summary>
        AcceptRequestPending = 2,
        /// <summary>
        /// Acceptance was refused locally.
        /// </summary>
        AcceptRefused = 0x4,
        /// <summary>
        /// Acceptance was refused by the remote peer.
        /// </summary>
        AcceptRefusedRemote = 0x8,
        /// <summary>
        /// A first group request for acceptance.
        /// </summary>
        FirstAcceptGroupRequest = 0x10,
        /// <summary>
        /// initial accreditation problem
        /// </summary>
        Certified = 0x100, // Means Temp Certif for the moment
        // names the callers of the other generation use
        none = None,
        UNKNOWN = None,
        TRUSTED_PEER = Accepted,
        AN_ACCEPTATION_REQUEST = AcceptRequestPending,
        A_DECLINED_PEER = AcceptRefused,
        AN_UNWANTED_PEER = AcceptRefusedRemote,
        LocalAcceptRequest = FirstAcceptGroupRequest,
        Verified = Certified,
        AN_UNKNOWN_PEER = 0x20,
        BANNED = 0x40,
        BLOCK = BANNED,
        Revoked = BANNED,
        Connected = 0x80,
        LOCAL = 0x200,
        Guest = 0x400,
        INSTALLED = 0x800,
        Completed = 0x1000,
        MergeError = 0x2000,
        PasswordValidated = 0x4000,
        Quarantine = 0x8000,
        RED = 0x10000,
        ReadyForTransfer = 0x20000,
        RemoveForCommit = 0x40000,
        RenewAdding = 0x80000,
        Shared = 0x100000,
        WaitForCommit = 0x200000,
        WaitingData = 0x400000,
        WHATEVER = 0x800000,
        // names the server uses
        BlackList = BANNED,
        CertifyAsked = 0x1000000,
        ModifyHimself = 0x2000000,
        // names of the older desktop generation
        FRIEND = Accepted,
        IsContact = Accepted,
        IsUser = Accepted,
        Online = Accepted,
        KnownOnline = Accepted,
        WAITING = AcceptRequestPending,
        AskForAcceptation = AcceptRequestPending,
        REFUSED = AcceptRefused,
        RefuseAccept = AcceptRefused,
        RejectedByMe = AcceptRefused,
        RejectedByRemoteUser = AcceptRefusedRemote,
        InitializeFriend = FirstAcceptGroupRequest,
        BlockedByMe = BANNED,
        IsUserForbidden = BANNED,
        IsLocal = LOCAL,
        AcceptationSent = 0x4000000,
        IsUserArchived = 0x8000000
    }

    /// <summary>
    /// Kind of long operation a progress form reports on.
    /// </summary>
    public enum ProgressFormType
    {
        /// <summary>
        /// Deletion of a whole group.
        /// </summary>
        DeleteGroup,
        // names the callers of the other generation use
        DELETE = DeleteGroup
    }
    #endregion

    /// <summary>
    /// Called for each object processed; returns whether to carry on.
    /// </summary>
    public delegate bool PerformProgressCallBack(ProgressFormType formType, IFSObject fsObject);
    /// <summary>
    /// Reports a step of the progress form; n gives a count for that step.
    /// </summary>
    public delegate void ProgressInitCallBack(ProgressFormType formType, ProgressFormStep step, int n);
    /// <summary>
    /// Builds the form used to show progress.
    /// </summary>
    public delegate Form CreateProgressFormCallBack();
}
