/*
 * Placeholder instant message that identifies a single peer and carries no content. GroupId, To
 * and Id return Guid.Empty; Content and Name return null; IsEarly and IsDeleted return false.
 * Every other member, including MarkProcessed, Delete and the Name setter, throws
 * NotImplementedException. Code handling an IInstantMessage therefore has to detect this type
 * before touching those members.
 */
using System;

using Com.EltaNex.Common.VirtualSpaceService;

namespace Com.EltaNex.Common.PeerService
{
    public class EmptyInstantMessage : IInstantMessage, ISEObject
    {
        private readonly Guid _fpid;

        public EmptyInstantMessage(Guid to)
        {
            // An empty Guid is refused with ArgumentNullException, even though Guid is not a
            // reference type.
            if(to == Guid.Empty)
                throw new ArgumentNullException();

            // The constructor parameter is named to, but its value is returned through From, and
            // To is always empty.
            _fpid = to;
        }

        public Guid GroupId
        {
            get { return Guid.Empty; }
        }

        public Guid From
        {
            get { return _fpid; }
        }

        public Guid To
        {
            get { return Guid.Empty; }
        }

        public Guid ConfId
        {
            // Throws NotImplementedException, so code handling messages must not read this
            // property on this type.
            get { throw new NotImplementedException(); }
        }

        public DateTime DateReceive
        {
            get { throw new NotImplementedException(); }
        }

        public string Content
        {
            get { return null; }
        }

        public bool Processed
        {
            get { throw new NotImplementedException(); }
        }

        public DateTime ProcessDate
        {
            get { throw new NotImplementedException(); }
        }

        public void MarkProcessed()
        {
            throw new NotImplementedException();
        }

        public void Delete()
        {
            throw new NotImplementedException();
        }

        #region ISEObject Membres

        public Guid Id
        {
            get { return Guid.Empty; }
        }

        public bool IsEarly
        {
            get { return false; }
        }

        public bool IsDeleted
        {
            get { return false; }
        }

        #endregion

        #region INamedObject Membres

        /// <summary>
        /// Reading Name gives null, while assigning it throws NotImplementedException.
        /// </summary>
        public string Name
        {
            get { return null;}
            set { throw new NotImplementedException();}
        }

        #endregion
    }
}
