/*
 * Shows a folder remotely with its group, parent folder id, description and deleted flag.
 */
using System;

namespace SEInterfaces.Remotable
{
    public interface IRemoteFolder : IRemoteFSObject
    {
        Guid GroupId { get; set; }
        string Description { get; set; }
        Guid ParentId { get; set; }
        bool IsDeleted { get; set; }
    }
}
