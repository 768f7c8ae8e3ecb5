/*
 * Pairs an ISEObject with a comment string, as listed by ISESearchClient.IdxQueuedObjects.
 */
using Com.EltaNex.Common.VirtualSpaceService;

namespace SEInterfaces.SearchEngine
{
    public interface IIdxQueuedSEObject
    {
        ISEObject SEObject { get; }
        string Comment { get; }
    }
}
