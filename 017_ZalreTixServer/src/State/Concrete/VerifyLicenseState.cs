using System;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Server.State.Concrete
{
    /// <summary>
    /// Verify license automaton state
    /// </summary>
    public class VerifyLicenseState : ServerState
    {
        private static readonly VerifyLicenseState instance = new VerifyLicenseState();

        /// <summary>
        /// Shared across contexts because the state is a singleton. UserConnect reads the value
        /// from the last OnEvent, which is the default enum value before any verification.
        /// </summary>
        private XValidationStatus vs;

        /// <summary>
        /// Remote access stays on here so clients can reach the licence service and install a
        /// licence.
        /// </summary>
        public override bool RemoteAccessEnabled{get { return true; }}

        #region ServerState Members

        public override ServerStateType StateType
        {
            get { return ServerStateType.Server_Verify_License; }
        }

        /// <summary>
        /// Instance of the verify license server state
        /// </summary>
        public static ServerState Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// User connection hook requesting a new license
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="context"></param>
        public override void UserConnect(Guid id, string name, IServerStateContext context)
        {
            // Relies on enum ordering: every status after LicencedChanged counts as needing a new
            // or trial licence.
            if (vs>XValidationStatus.LicencedChanged)
                OnUserActionRequired(new UserActionRequiredArgs(id, EventType.EVT_USER_TRIAL_NERROR_INSTALL));
        }

        /// <summary>
        /// produce a transition to the next state
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transition"></param>
        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            Trace("LGMR> Verify license state");
            // Verification runs on every event, but only a Start transition can move the machine
            // forward.
            vs = context.RemoteServer.LicenseService.Verify();

            Trace("LGMR> VS = " + vs);
            if (transition.Name == TransitionName.Start)
            {
                if (vs > XValidationStatus.LicencedChanged)
                {
                    Trace("LGMR>License required");
                    OnUserActionRequired(new UserActionRequiredArgs(Guid.Empty, EventType.EVT_USER_TRIAL_NERROR_INSTALL));
                    return;
                }
                Trace("LGMR>Continue next state");
                var tr = new Transition(TransitionName.Start);
                context.OnEvent(tr);
            }
        }

        #endregion ServerState Members
    }
}
