/*
 * Carries one CacheLease as event data, which handlers read through the read-only ExpiredObject
 * property.
 */
using System;

namespace ZalreTixWinExplorer.Helper.Cache
{
    public class LeaseEventArgs<TValue> : EventArgs
    {
        private readonly CacheLease<TValue> expiredObject;

        public LeaseEventArgs(CacheLease<TValue> expiredObject)
        {
            this.expiredObject = expiredObject;
        }

        public CacheLease<TValue> ExpiredObject
        {
            get { return expiredObject; }
        }
    }
}
