/*
 * Adds to that identity the permission, author and modifier ids, creation, update and deletion
 * times, and the FullPath and SEFullPath strings.
 */
using System;
using Com.EltaNex.Common.CalneDex.Permissions;

namespace SEInterfaces.Remotable
{
    public interface IRemoteFSObject : IRemoteFSChangable
    {
        Permission Permission { get; set; }

        Guid AuthorId { get; set; }
        Guid ModifierId { get; set; }
        DateTime DateCreate { get; set; }
        DateTime DateUpdate { get; set; }
        DateTime DateDelete { get; set; }

        string FullPath { get; set; }
        string SEFullPath { get; set; }
    }
}
