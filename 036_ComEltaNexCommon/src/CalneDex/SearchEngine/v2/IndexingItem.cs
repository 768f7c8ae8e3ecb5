/*
 * Holds an immutable request to index one object: its id, object type and action, all set once by
 * the constructor. Two items are equal when all three values match, and the hash, operators and
 * string form are built from those same values, so items can act as keys or be deduplicated in
 * sets.
 */
using System;

namespace Com.EltaNex.Common.CalneDex.SearchEngine.v2
{
	internal class IndexingItem
	{
        readonly Guid id;
        readonly SEObjectTypes objectType;
        readonly IndexingAction action;

        public IndexingItem(Guid id, SEObjectTypes objectType, IndexingAction action)
        {
            this.id = id;
            this.objectType = objectType;
            this.action = action;
        }

        public IndexingAction Action
        {
            get
            {
                return action;
            }
        }

        public Guid Id
        {
            get 
            {
                return id;
            }
        }

        public override int GetHashCode()
        {
            // Concatenates the id text with the numeric type and action, so items that Equals
            // treats as equal give the same string and therefore the same hash.
            string s = id.ToString() + (int)objectType + (int)Action;
            return s.GetHashCode();
        }

        public override string ToString()
        {
            // Renders the id then numeric codes, e.g. type 3 and action 1 give "<id>-T:3-A:1".
            return string.Format("{0}-T:{1}-A:{2}", Id, (int)ObjectType, (int)Action);
        }

        public override bool Equals(object obj)
        {
            IndexingItem ii = obj as IndexingItem;
            // A null argument or an object that isn't an IndexingItem is never equal.
            if (object.ReferenceEquals(ii, null)) return false;
            else if (object.ReferenceEquals(ii, this)) return true;
            else if (ii.Id == Id && ii.ObjectType == ObjectType && ii.Action == Action) return true;
            else return false;
        }

        public static bool operator ==(IndexingItem ii1, IndexingItem ii2)
        {
            // Uses ReferenceEquals rather than == so the null checks don't recurse into this
            // operator.
            if (object.ReferenceEquals(ii1, null) && object.ReferenceEquals(ii2, null)) return true;
            else if (object.ReferenceEquals(ii1, null) || object.ReferenceEquals(ii2, null)) return false;
            else return ii1.Equals(ii2);
        }

        public static bool operator !=(IndexingItem ii1, IndexingItem ii2)
        {
            return !(ii1 == ii2);
        }

        public SEObjectTypes ObjectType
        {
            get
            { 
                return objectType;
            }
        }
    }
}
