/*
 * Server state for WAN use that waits on the firewall. While the firewall is neither unblocked nor
 * in pass-through mode, both a connecting user and an incoming event raise a firewall-required
 * user-action request. Once either flag is set, an event moves the context on with a Start
 * transition. One shared instance serves every use.
 */
using System;
using ZalreTix.Remote.Server;
using ZalreTix.Remote;

namespace ZalreTix.Server.State.Concrete
{
    /// <summary>
    /// WAN is deactivate
    /// </summary>
    class FireWallState : ServerState
    {
        /// <summary>
        /// Single shared instance, so handlers subscribed to its events stay attached across every
        /// use of this state.
        /// </summary>
        private static readonly FireWallState instance = new FireWallState();

        public static FireWallState Instance { get { return instance; } }

        public override ServerStateType StateType
        {
            get { return ServerStateType.Server_Firewall_Required_For_Wan; }
        }

        public override void UserConnect(Guid id, string name, IServerStateContext context)
        {
           // UserConnect only asks for user action; it never moves the context on, even when the
           // firewall is already open.
           if (!context.FireWall.IsUnBlocked
               && !context.FireWall.PassThrough)
                OnUserActionRequired( new UserActionRequiredArgs(Guid.Empty, EventType.Firewall_Required_For_Wan));
        }

        public override void OnEvent(IServerStateContext context, Transition transition)
        {
            if (!context.FireWall.IsUnBlocked
                && !context.FireWall.PassThrough)
                OnUserActionRequired(new UserActionRequiredArgs(Guid.Empty, EventType.Firewall_Required_For_Wan)); 
            else
            {
                // The incoming transition is ignored; any event after the firewall opens produces
                // a Start transition.
                context.OnEvent(new Transition(TransitionName.Start));
                return;
            }
        }
    }
}
