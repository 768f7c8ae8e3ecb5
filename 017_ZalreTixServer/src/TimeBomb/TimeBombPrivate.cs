/*
 * Trial variant that labels the licensing button as an upgrade, runs for 30 days and checks every
 * 10 seconds once started.
 */
using System.Collections.Generic;
using Com.EltaNex.Common.Localization;
using ZalreTix.Server.State;
using ZalreTix.Remote.TimeBomb;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Server.TimeBomb
{
    class TimeBombPrivate : TimeBombManager
    {
        /// <summary>
        /// Readonly and initialized to false, so PrivateAllowed reports false just as the base
        /// does.
        /// </summary>
        readonly bool m_privAllowed = false;

        public TimeBombPrivate(IServerStateContext context) : base(context) {}

        public override bool PrivateAllowed { get { return m_privAllowed; } }

        /// <summary>
        /// Same button results as the base, but with the Button.Upgrade label instead of
        /// Button.ActivateLicense.
        /// </summary>
        protected override Dictionary<string, object> ButtonsWithClose
        {
            get
            {
                var map = new Dictionary<string, object> {
                    { "Button.Upgrade", TimeBombButton.Open },
                    { "Button.Close", TimeBombButton.Close }
                };

                return map;
            }
        }

        protected override Dictionary<string, object> ButtonsWithContinue
        {
            get
            {
                var map = new Dictionary<string, object> {
                    { "Button.Upgrade", TimeBombButton.Open },
                    { "Button.Continue", TimeBombButton.Continue }
                };

                return map;
            }
        }

        public override string Title { get { return LocalizedString.Get("Title.SEPane");  } }
        /// <summary>
        /// Milliseconds: the first check runs 10 seconds after StartBombing, then every 10 seconds
        /// while authorized.
        /// </summary>
        public override long ActivateDelay { get { return 10000L; } }
        public override long NextDelay { get { return 10000L; } }
        public override int MaxDays { get { return 30; } }
    }
}
