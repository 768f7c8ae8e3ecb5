/*
 * Defines the types that cross the boundary between client and server. GroupInfos is a by-value
 * snapshot of a group's folders, documents, membership flags and permission.
 * RemoteDelegateMediator lets a remote caller invoke an error callback held in its own process.
 * Events flow from RemoteService on the server, which keeps proxies to registered listener URLs
 * and pushes each event to them, to RemoteEventBroadCaster in the client, which relays it to
 * handlers subscribed to its static RemoteFSEvent. The server drops any listener whose call
 * throws.
 */
using System;
using System.Collections.Generic;
using SEInterfaces;
using System.Collections;
using SEInterfaces.UILogic;
using Com.EltaNex.Common.CalneDex.Permissions;
using System.Runtime.Remoting;
using System.Diagnostics;
using System.Runtime.Remoting.Contexts;

namespace SEInterfaces.Remotable
{
    /// <summary>
    /// Being serializable rather than marshal-by-reference, an instance is copied to the receiver,
    /// so the receiver's changes are not seen by the sender.
    /// </summary>
    [Serializable]
    public class GroupInfos
    {
        private readonly IList<IRemoteFolder> folders;
        private readonly IList<IRemoteDocument> documents;
        private readonly Permission permission;
        private readonly bool isMember = false;
        private readonly bool canEnter = false;
        /// <summary>
        /// The lists are stored as given, not copied, so a caller that changes them after
        /// construction also changes this object's contents.
        /// </summary>
        public GroupInfos(IList<IRemoteFolder> folders, IList<IRemoteDocument> documents, bool isMember, bool canEnter,
            Permission permission)
        {
            this.folders = folders;
            this.documents = documents;
            this.isMember = isMember;
            this.canEnter = canEnter;
            this.permission = permission;
        }

        public Permission Permission
        {
            get { return permission; }
        }

        public IList<IRemoteFolder> Folders
        {
            get { return folders; }
        }

        public IList<IRemoteDocument> Documents
        {
            get { return documents; }
        }

        public bool IsMember
        {
            get { return isMember; }
        }

        public bool CanEnter
        {
            get { return canEnter; }
        }
    }

    /// <summary>
    /// The receiver gets a proxy to this object, so a remote call to UiErrorTrappedCallBackRemote
    /// runs the delegate set in the process that created it.
    /// </summary>
    public class RemoteDelegateMediator : MarshalByRefObject
    {
        private UIErrorTrappedCallBack uiErrorTrappedCallBackLocally;
        /// <summary>
        /// Does nothing when no local callback has been set; the exception, flag and arguments are
        /// passed through unchanged.
        /// </summary>
        public void UiErrorTrappedCallBackRemote(Exception ex, bool unexpected, params string[] args)
        {
            if (UiErrorTrappedCallBackLocally != null)
                UiErrorTrappedCallBackLocally(ex, unexpected, args);
        }

        public UIErrorTrappedCallBack UiErrorTrappedCallBackLocally
        {
            get
            {
                return uiErrorTrappedCallBackLocally;
            }
            set
            {
                uiErrorTrappedCallBackLocally = value;
            }
        }
    }

    [Synchronization]
    public class RemoteEventBroadCaster : MarshalByRefObject, IRemoteEventListener
    {        
        /// <summary>
        /// The backing delegate is static, so every instance shares one subscriber list, and
        /// UpdateListener on any instance reaches all handlers.
        /// </summary>
        private static RemoteFSEventHandle remoteFSEventHandlers;
        private static event RemoteFSEventHandle remoteFSEventStorage
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                remoteFSEventHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                remoteFSEventHandlers -= value;
            }
        }

        public static RemoteMethodHandleDelegate MethodHandler;

        /// <summary>
        /// A handler is added only if no equal delegate (same target and method) is already in the
        /// invocation list; subscribing the same handler twice still gives one call per event.
        /// </summary>
        public static event RemoteFSEventHandle RemoteFSEvent
        {
            add
            {
                bool subscribed = false;
                if (remoteFSEventHandlers != null)
                {
                    Delegate[] dels = remoteFSEventHandlers.GetInvocationList();
                    foreach (Delegate del in dels)
                    {
                        if (del.Equals(value))
                        {
                            subscribed = true;
                            break;
                        }
                    }
                }
                if (!subscribed)
                    remoteFSEventHandlers += value;
            }
            // Removing a handler that was never subscribed leaves the list unchanged.
            remove { remoteFSEventHandlers -= value; }
        }

        public RemoteEventBroadCaster()
        {
        }

        /// <summary>
        /// A null lease never expires, so the singleton stays reachable for as long as the server
        /// holds its URL.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Handlers run in subscription order; if one throws, the rest are skipped and the
        /// exception goes back to the calling RemoteService, which then removes this listener's
        /// URL. With no subscribers, the event is dropped.
        /// </summary>
        public void UpdateListener(RemoteFSEventType eventType, Dictionary<string, object> args)
        {
            if (remoteFSEventHandlers != null)
                remoteFSEventHandlers(eventType, args);
        }
    }


    public class RemoteService : MarshalByRefObject, IRemoteService
    {
        /// <summary>
        /// Static, so all RemoteService instances share one listener table that holds one proxy per
        /// URL.
        /// </summary>
        private static readonly Dictionary<string, IRemoteEventListener> listeners = new Dictionary<string, IRemoteEventListener>();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool HasUpdateListeners   
        {
            get { return listeners.Count > 0; }
        }

        /// <summary>
        /// Listeners are called one after another while the lock is held, so a slow listener delays
        /// the rest. Failed URLs are collected and removed only after the loop, because a
        /// Dictionary cannot change while it is being enumerated. UnRegisterRemoteListener takes
        /// the same lock again, which Monitor's reentrancy allows.
        /// </summary>
        public void UpdateListeners(RemoteFSEventType eventType, Dictionary<string, object> args)
        {
            List<string> removelist;
            lock (listeners)
            {
                removelist = new List<string>();
                foreach (KeyValuePair<string, IRemoteEventListener> kvpair in listeners)
                {
                    try
                    {
                        kvpair.Value.UpdateListener(eventType, args);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(">>>>> UpdateListeners error : " + ex.Message);
                        removelist.Add(kvpair.Key);
                    }
                }
                foreach (string remove in removelist)
                {
                    UnRegisterRemoteListener(remove);
                }
            }
        }

        /// <summary>
        /// Registering a URL that is already present replaces its proxy. Because the proxy is
        /// created without contacting the listener, a bad URL is found only at the next
        /// UpdateListeners call, which then drops it.
        /// </summary>
        public void RegisterRemoteListener(string url)
        {
            lock (listeners)
            {
                UnRegisterRemoteListener(url);
                if (!listeners.ContainsKey(url))
                {
                    IRemoteEventListener listener = (IRemoteEventListener)Activator.GetObject(typeof(IRemoteEventListener), url);
                    listeners.Add(url, listener);
                }
            }
        }

        /// <summary>
        /// Unregistering a URL that is not present does nothing.
        /// </summary>
        public void UnRegisterRemoteListener(string url)
        {
            lock (listeners)
            {
                if (listeners.ContainsKey(url))
                {
                    listeners.Remove(url);
                }
            }
        }
    }
}
