/*
 * Serializable generic triple extending the pair with a third, read-only value of type W.
 */
using System;

namespace ZalreTix.Remote {
    [Serializable]
    public class ZalreTixTriplet<U, V, W>: ZalreTixPair<U, V> {
        private readonly W third;


        /// <summary>
        /// First and second go to the pair's constructor; third is kept here.
        /// </summary>
        public ZalreTixTriplet(U first, V second, W third) : base(first, second) {
            this.third = third;
        }

        public W Third { get { return this.third; } }
    }
}
