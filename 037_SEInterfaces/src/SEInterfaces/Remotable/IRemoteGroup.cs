using System;
using Com.EltaNex.Common.GroupService;

namespace SEInterfaces.Remotable
{
    /// <summary>
    /// Remotable group; RootFolderId is the entry point to its folder tree.
    /// </summary>
    public interface IRemoteGroup : IRemoteFSObject
    {
        bool AccessGranted { get; set; }

        GroupType Type { get; set; }

        Guid RootFolderId { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Password is readable and writable through this remotable interface.
        /// </summary>
        string Password { get; set; }
        string ToolTips { get; }


        /// <summary>
        /// Returns true whereas the user has at least one moderator right
        /// </summary>
        bool HasModerator { get; }
    }
}
