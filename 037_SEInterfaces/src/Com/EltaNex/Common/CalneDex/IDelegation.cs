/*
 * Describes a record that ties a peer to a group for the span from Begin to End, with its own id
 * and a free comment.
 */
using System;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;

namespace Com.EltaNex.Common.CalneDex
{
    public interface IDelegation
    {
        Guid Id { get; set; }
        Guid GroupId { get; set; }
        Guid PeerId { get; set; }
        DateTime Begin { get; set; }
        DateTime End { get; set; }
        string Comment { get; set; }
    }
}
