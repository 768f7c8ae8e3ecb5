/*
 * Gives every remote object a Guid, a name and a RemoteObjectType saying which kind it is.
 */
using System;

namespace SEInterfaces.Remotable
{
    public enum RemoteObjectType {Group, Folder, Document, Release, Peer};

    public interface IRemoteFSChangable
    {
        Guid Id { get; set; }
        string Name { get; set; }
        RemoteObjectType ObjectType { get;}
    }
}
