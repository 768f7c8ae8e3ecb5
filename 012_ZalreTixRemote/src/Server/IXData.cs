using System;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Remote.Server
{
    /// <summary>
    /// Represents a service that provides general informations about internal structures of this server.
    /// </summary>
    public interface IXData
    {
        /// <summary>
        /// Checks on a group is in the server repository.
        /// </summary>
        /// <param name="groupId">The group id.</param>
        /// <returns>True if the group is in the server repository.</returns>
        bool IsMemberGroupId(Guid groupId);

        /// <summary>
        /// Gets the SEE folder.
        /// </summary>
        /// <returns></returns>
        string GetSEFolder();
    }
}
