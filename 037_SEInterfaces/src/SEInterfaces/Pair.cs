/*
 * Serializable, mutable pair of two values. Pairs sort by their first value only, which is why T
 * must be comparable.
 */
using System;

namespace SEInterfaces
{
    [Serializable]
    public class Pair<T, U> : IComparable<Pair<T,U>> where T : IComparable<T>
    {
        private T first;
        public T First
        {
            get { return first; }
            set { first = value; }
        }

        private U second;
        public U Second
        {
            get { return second; }
            set { second = value; }
        }

        public Pair(T first, U second)
        {
            this.first = first;
            this.second = second;
        }

        #region IComparable<pair<T,U>> Membres

        /// <summary>
        /// Only First is compared, and Second is ignored. Pairs (2,"a") and (5,"b") give a negative
        /// result, while (2,"a") and (2,"z") compare equal. A null other or null First throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(Pair<T,U> other)
        {
            return First.CompareTo(other.First);
        }

        #endregion
    }
}
