/*
 * Variant with a 30-day period, checks every 30 seconds, its own expires-in message key, and an
 * IsInTransaction flag built from two fixed fields.
 */
using Com.EltaNex.Common.Localization;
using ZalreTix.Server.State;

namespace ZalreTix.Server.TimeBomb
{
    class TimeBombPro : TimeBombManager
    {
        /// <summary>
        /// Both fields are readonly and set to false, so IsInTransaction always returns false.
        /// </summary>
        readonly bool isInvalidState = false;
        readonly bool isInVersionExpired = false;

        public TimeBombPro(IServerStateContext context) : base(context) { }

        public override bool IsInTransaction
        {
            get { return isInvalidState || isInVersionExpired; }
        }

        public override string ExpiresInMessage { get { return "Message.Pro.ActivatesIn"; } }
        public override string Title { get { return LocalizedString.Get("Title.SEPane"); } }
        /// <summary>
        /// First check 30 seconds after StartBombing, then every 30 seconds while authorized.
        /// </summary>
        public override long ActivateDelay { get { return 30000L; } }
        public override long NextDelay { get { return 30000L; } }
        public override int MaxDays { get { return 30; } }
    }
}
