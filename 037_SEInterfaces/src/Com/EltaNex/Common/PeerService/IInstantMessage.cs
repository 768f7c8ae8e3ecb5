using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SEInterfaces;
using SEInterfaces.Remotable;
using SEInterfaces.Permissions;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.DocumentService;

namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// A message sent to a peer or a group (implemented by InstantMessage).
    /// </summary>
    public interface IInstantMessage : ISEObject
    {
        string Content { get; }
        DateTime DateReceive { get; }
        void Delete();
        /// <summary>
        /// From and To are ids, not peer objects; the caller resolves them.
        /// </summary>
        Guid From { get; }
        Guid GroupId { get; }
        bool Processed { get; }
        Guid To { get; }
    }
}

namespace Com.EltaNex.Common.PeerService
{
    /// <summary>
    /// The exception is handed in as an argument, so a handler should check e before using im.
    /// </summary>
    public delegate void ConfMessageReceivedHandler(Exception e, bool local, IInstantMessage im);
}
