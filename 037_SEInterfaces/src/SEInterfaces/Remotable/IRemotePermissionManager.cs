namespace SEInterfaces.Remotable
{
    using System;
    using System.Collections.Generic;
    using Com.EltaNex.Common.CalneDex.Permissions;

    /// <summary>
    /// Permission queries; the overloads without a peer id refer to the local user.
    /// </summary>
    public interface IRemotePermissionManager
    {
        /// <summary>
        /// Gets the permission a peer has for an object
        /// </summary>
        /// <param name="obj">the object id</param>
        /// <param name="peer">the peer id</param>
        /// <returns>the peer's permission</returns>
        Permission GetPermission(Guid obj, Guid peer);

        /// <summary>
        /// Gets the permission for the local user
        /// </summary>
        /// <param name="obj">the object</param>
        /// <returns>the rights of the local user</returns>
        Permission GetPermission(Guid obj);

        /// <summary>
        /// Checks if the local user has the specified right to the given object.
        /// </summary>
        /// <param name="obj">the object id</param>
        /// <param name="right">the right</param>
        /// <returns></returns>
        bool CheckPermission(Guid obj, RightEnum right);

        /// <summary>
        /// Returns a list of Rights values and takes no object or peer.
        /// </summary>
        IList<Rights> GetRights();
    }
}
