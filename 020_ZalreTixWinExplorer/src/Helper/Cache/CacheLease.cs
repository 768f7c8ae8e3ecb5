/*
 * Holds one cached value with a countdown of remaining lifetime that Increment and Decrement
 * adjust. The countdown and its limit are read and changed under a lock on the lease instance.
 */
using System;
using System.Runtime.CompilerServices;

namespace ZalreTixWinExplorer.Helper.Cache
{
    public class CacheLease<TValue>
    {
        private readonly TValue cacheObject;
        private readonly TimeSpan maxTime;
        private TimeSpan timeToLive;

        public TValue CacheObject
        {
            get { return cacheObject; }
        }

        /// <summary>
        /// The lease starts full: remaining time equals maxTime.
        /// </summary>
        public CacheLease(TimeSpan maxTime, TValue cacheObject)
        {
            this.timeToLive = maxTime;
            this.maxTime = maxTime;
            this.cacheObject = cacheObject;
        }

        public TimeSpan MaxTime
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return maxTime; }
        }

        public TimeSpan TimeToLive
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return timeToLive; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Increment(TimeSpan increment)
        {

            // The value is capped at maxTime: with a 10 min maximum and 8 min left, adding 5 min
            // gives 10 min, not 13.
            timeToLive = timeToLive.Add(increment);
            if (timeToLive > maxTime)
                timeToLive = maxTime;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Decrement(TimeSpan dec)
        {
            // Only the value before subtracting is checked, so one step can go below zero: 1 s
            // minus 5 s leaves -4 s.
            if (timeToLive > TimeSpan.Zero)
            {
                timeToLive = timeToLive.Subtract(dec);
            }
        }

        
    }
}
