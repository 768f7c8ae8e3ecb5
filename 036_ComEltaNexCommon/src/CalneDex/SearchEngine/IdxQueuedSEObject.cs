/*
 * Immutable pair of a search-engine object and a comment, both set once in the constructor and
 * only read afterwards through the IIdxQueuedSEObject properties.
 */
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces.SearchEngine;

namespace Com.EltaNex.Common.CalneDex.SearchEngine
{
    class IdxQueuedSEObject : IIdxQueuedSEObject
    {
        private readonly ISEObject seObject;
        private readonly string comment;

        public IdxQueuedSEObject(ISEObject seObject, string comment)
        {
            this.seObject = seObject;
            this.comment = comment;
        }

        public ISEObject SEObject
        {
            get { return seObject; }
        }

        public string Comment
        {
            get { return comment; }
        }
    }
}
