/*
 * Identity shared by objects: read-only id, two state flags and a settable name.
 */
using System;
namespace Com.EltaNex.Common.VirtualSpaceService
{
    public interface ISEObject
    {
        Guid Id { get; }
        bool IsEarly { get; }
        bool IsDeleted { get; }
        string Name { get; set; }
    }
}
