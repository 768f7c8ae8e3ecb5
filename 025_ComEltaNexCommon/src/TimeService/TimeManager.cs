/*
 * Static time helpers: Now is UTC and NowLocal is local time, with culture-based formatting and
 * parsing and two sentinel values that stand for invalid dates.
 */
using System;
using System.Threading;

namespace Com.EltaNex.Common.TimeService
{
    public sealed class TimeManager
    {
        public static DateTime Now
        {
            get { return DateTime.UtcNow; }
        }

        public static DateTime NowLocal
        {
            get { return DateTime.Now; }
        }


        public static string ToString(DateTime dt)
        {
            return dt.ToString(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Strings are parsed with Global.Data.InternalCulture and can throw FormatException.
        /// DateTime values pass through, and anything else, including null, gives MinInvalid.
        /// </summary>
        public static DateTime DateTimeFromDb(Object o)
        {
            if (o is string)
                return DateTime.Parse((string)o, Global.Data.InternalCulture);
            else if (o is DateTime)
                return (DateTime)o;
            else
                return TimeManager.MinInvalid;
        }

        public static DateTime MaxInvalid
        {
            get
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Sentinel 1760 years after DateTime.MinValue, recomputed on each read.
        /// </summary>
        public static DateTime MinInvalid
        {
            get
            {
                DateTime dt = DateTime.MinValue;
                return dt.AddYears(1760);
            }
        }
    }
}
