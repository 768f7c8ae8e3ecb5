/*
 * Base class for the server's states. Each state reports its type and reacts to transitions in
 * OnEvent. It raises user-action, WAN-failure and create-handlers events through protected On*
 * helpers. Defaults keep remote access off, forbid working-directory changes and make the
 * directory property throw. InitVSS runs a one-time, process-wide setup of the virtual space,
 * object and peer services. That setup is guarded by a static flag shared by every state subclass.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Com.EltaNex.Common;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using Com.EltaNex.Tools;
using ZalreTix.Server.Configuration;
using ZalreTix.Remote;
using ZalreTix.Remote.Server;

namespace ZalreTix.Server.State
{
    public abstract class ServerState
    {
        protected virtual void Trace(string message, params object[] args)
        {
            // The message is used as a format string even when args is empty, so callers must
            // double any literal braces in it or String.Format throws.
            var info = string.Format(@"|Ctx [{0}]>:", StateType);
            System.Diagnostics.Trace.WriteLine(String.Format(info + message, args));
        }

        /// <summary>
        /// 0 until the first InitVSS call and 1 afterwards; it is static, so one flag covers all
        /// state classes.
        /// </summary>
        private static int m_init;
        /// <summary>
        /// Abstract state name
        /// </summary>
        public abstract ServerStateType StateType { get; }

        /// <summary>
        /// This method is called when the state is set to the context
        /// </summary>
        /// <param name="context"></param>
        public abstract void OnEvent(IServerStateContext context, Transition transition);

        public virtual bool RemoteAccessEnabled { get { return false; } }

        #region Events

        public event EventHandler<UserActionRequiredArgs> UserActionRequired;
        public event EventHandler<WanRegisteringFailedArgs> WanRegisteredFailed;
        public event EventHandler CreateEventHandlers;

        #endregion

        /// <summary>
        /// A user is connecting to this computer
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public virtual void UserConnect(Guid id, string name, IServerStateContext context)
        {

        }

        public virtual bool CanChangeWorkingDirectory { get { return false; } }

        public virtual String WorkingDirectory
        {
            // Both accessors throw unless a subclass overrides them; callers should check
            // CanChangeWorkingDirectory first.
            get { throw new InvalidOperationException("WorkingDirectory"); }
            set { throw new InvalidOperationException("WorkingDirectory"); }
        }

        protected virtual void OnUserActionRequired(UserActionRequiredArgs arg)
        {
            // Copies the delegate to a local before the null check, so a handler removed on
            // another thread between check and call cannot cause a null invocation.
            var h = UserActionRequired;
            if (h != null) h(this, arg);
        }

        protected virtual void OnCreateEventHandlers(EventArgs args)
        {
            var h = CreateEventHandlers;
            if (h != null) h(this, args);
        }

        protected virtual void OnWanRegistrationFailed(WanRegisteringFailedArgs arg)
        {
            var h = WanRegisteredFailed;
            if (h != null) h(this, arg);
        }

        public virtual string Description { get { return string.Empty; } }

        public virtual void OnAbort(IServerStateContext context, Exception ex)
        {
            // Abort carries the exception in a parameter named "exception" for whichever state
            // handles the transition.
            var onAbortTransition = new Transition(TransitionName.Abort);
            onAbortTransition.Parameters.Add(new TransitionParameter("exception", ex));
            context.OnEvent(onAbortTransition);
        }

        protected void InitVSS(IServerStateContext context)
        {
            // Only the caller that switches the flag from 0 to 1 runs the setup; the flag is never
            // reset, so later calls skip it even if this run throws part way.
            if (Interlocked.CompareExchange(ref m_init, 1, 0) == 0)
            {
                Trace("Start VSS Initialization");
                Initializer.LoadState(context.CoreServer.VirtualSpaceService as IInitializable);
                Initializer.LoadState(new IInitializableNotif());                 
                Initializer.LoadState(SearchClientFactory.Intance as IInitializable);
                Initializer.LoadState(MergeConfigManager.Instance);
                //stop the vss first
                context.CoreServer.VirtualSpaceService.StopNetworking();

                context.CoreServer.VirtualSpaceService.Init(Data.IncomingDirectoryPath);

                Trace("PS initialization");
                // Both services are assigned to the core server before PeerService.Init, so Init
                // runs on the instance other code will reach through the context.
                context.CoreServer.ObjectService = ObjectServiceSingleton.Get();
                context.CoreServer.PeerService = PeerServiceSingleton.Get();

                context.CoreServer.PeerService.Init();
                Trace("End of PS initialization");
            }
        }
    }
}
