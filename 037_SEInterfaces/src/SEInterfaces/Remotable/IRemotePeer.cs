/*
 * Describes a peer read-only, adding only a description and creation and update times.
 */
using System;

namespace SEInterfaces.Remotable
{
    public interface IRemotePeer : IRemoteFSChangable
    {
        string Description { get; }
        DateTime DateCreate { get; }
        DateTime DateUpdate { get; }
    }
}
