using System;

namespace ZalreTix.Remote {
    /// <summary>
    /// A serializable key and value, as the remote services exchange them.
    /// </summary>
    [Serializable]
    public class ZalreTixPair<U, V> {
        private readonly U key;
        private readonly V value;

        public ZalreTixPair(U key, V value) {
            this.key = key;
            this.value = value;
        }

        public U Key { get { return this.key; } }

        public V Value { get { return this.value; } }

        public U First { get { return this.key; } }

        public V Second { get { return this.value; } }
    }
}
