/*
 * Event data naming the object that was indexed and whether the event reports its deletion. The
 * one-argument constructor leaves IsDeleted false.
 */
using System;

namespace SEInterfaces.SearchEngine
{
    public class SEIndexedArgs : EventArgs
    {
        private readonly object indexedObject;
        public bool IsDeleted { get { return isDeleted; } }
        private readonly bool isDeleted = false;

        public SEIndexedArgs(object indexedObject)
        {
            this.indexedObject = indexedObject;
        }

        public SEIndexedArgs(object indexedObject, bool deleted)
        {
            this.indexedObject = indexedObject;
            isDeleted = deleted;
        }

        public object IndexedObject
        {
            get { return indexedObject; }
        }
    }
}
