using System;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.EventArgument
{
	/// <summary>
    /// Represents informations about the state of a Group.
	/// </summary>
	public enum XGroupState
    {
		/// <summary>
		/// None means no state has been given.
		/// </summary>
		None,
		Created,
		Modified,
		/// <summary>
        /// Special state which allow to handle remote group deletion which may be local by taking into account local group membership.
		/// </summary>
		Registered,
		/// <summary>
		/// Deletes the peer's local copy only.
		/// </summary>
		DeletePeerLocally,
		/// <summary>
		/// States the server passes on from the core (XObjectCreator), then the clients' names.
		/// </summary>
		DbAlreadyExist,
		DbNotFoundForSend,
		GroupNotRegistered,
		RegistrationNotFound,
		Default,
		Unknown,
		Active,
		Add,
		Join,
		Leave  }

	/// <summary>
    /// Action performed toward a group according to a peer.
	/// </summary>
	public enum XGroupAction
    {
		/// <summary>
		/// Request, then refuse or accept, for both joining and leaving.
		/// </summary>
		Join,
		RefuseJoin,
		AcceptJoin,
		Leave,
		RefuseLeave,
		AcceptLeave,
		/// <summary>
		/// The core's actions the server passes on (XObjectCreator), then the clients' names.
		/// </summary>
		JoinWithoutPassword,
		RejectInvitation,
		CantLeaveModerator,
		UnknownInvitation,
		XGA_ACCEPT = AcceptJoin,
		XGA_REJECT = RefuseJoin,
		XGA_DIAG
	}
}
