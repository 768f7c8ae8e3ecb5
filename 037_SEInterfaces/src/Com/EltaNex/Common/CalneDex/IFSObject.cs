/*
 * Extends a changeable, identified object with its creator, last modifier and deleter, creation,
 * update and deletion dates, two path strings and an owning group. Lifecycle calls are Delete,
 * Undelete and Destroy, the last for complete removal.
 */
using System;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.CalneDex
{
    // BEGIN_LINT_OK
    public interface IFSObject : IFSChangable, ISEObject
    {
        /// <summary>
        /// Author and Modifier each pair an id with a peer accessor; DeletorId has no matching peer
        /// property.
        /// </summary>
        Guid AuthorId { get; }
        IPeer Author { get; }
        Guid ModifierId { get; }
        IPeer Modifier { get; }
        Guid DeletorId { get; }
        DateTime DateCreate { get; }
        DateTime DateUpdate { get; }
        DateTime DateDelete { get; }
        string FullPath { get; }
        string SEFullPath { get; }
        IGroup MyGroup { get; }
        void Delete();
        void Undelete();
        /// <summary>
        /// complete destruction of the folder
        /// </summary>
        void Destroy();
    }
    // END_LINT_OK
}
