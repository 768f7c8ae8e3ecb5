using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalreTix.Remote.Server;
using ZalreTix.Client.Remoting.Observer;
using System.IO;
using System.Diagnostics;

namespace ZalreTix.Client.Remoting
{
    /// <summary>
    /// Register an observer for zalretix client
    /// </summary>
    public class ClientObserver : RemoteClientObserver
    {
        /// <summary>
        /// Maps event types and observers interested about this event.
        /// </summary>
        private readonly Dictionary<EventType, IObserver> observers = new Dictionary<EventType, IObserver>();
        /// <summary>
        /// Lis of event types to be exclude from event subscription and handling (Clears the list to handle all events. No init)
        /// </summary>
        private readonly List<EventType> excludedEventType = new List<EventType>();

        /// <summary>
        /// The live list is returned, so callers add or remove exclusions directly; only
        /// Subcribe2Event checks it, while Unsubcribe2Event and incoming events ignore it.
        /// </summary>
        public List<EventType> ExcludedEventType
        {
            get { return excludedEventType; }
        }

        /// <summary>
        /// Registers observer and map it to its supported event types
        /// </summary>
        /// <param name="obs"></param>
        public void RegisterObserver(IObserver obs)
        {
            if (obs.SupportedEventTypes == null)
                throw new InvalidDataException();
            foreach (var eventType in obs.SupportedEventTypes)
            {
                // The first observer registered for an event type keeps it; later observers
                // claiming the same type are silently skipped.
                if (!observers.ContainsKey(eventType))
                    observers.Add(eventType, obs);
            }
        }

        /// <summary>
        /// Subscribes an event handler to the observer registered for the event type
        /// </summary>
        /// <param name="eventType"></param>
        public void Subcribe2Event(EventType eventType, EventHandler evh)
        {
            // Excluded types return before the null check, so a null handler for an excluded type
            // raises no error.
            if (ExcludedEventType.Contains(eventType))
                return;
            if (evh == null)
                throw new ArgumentNullException();
            IObserver obs;
            // An event type no observer registered for cannot be subscribed to and throws.
            if (!observers.TryGetValue(eventType, out obs))
                throw new NotSupportedException("Observer.InvalidEvent");
            obs.Subcribe2Event(eventType, evh);
        }

        /// <summary>
        /// Unregister the observer event handlers
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="evh"></param>
        public void Unsubcribe2Event(EventType eventType, EventHandler evh)
        {
            if (evh == null)
                throw new ArgumentNullException();
            IObserver obs;
            if (!observers.TryGetValue(eventType, out obs))
                throw new NotSupportedException("Observer.InvalidEvent");
            obs.Unsubcribe2Event(eventType, evh);
        }

        public ClientObserver(Guid id, string name) : base(id, name)
        {

        }

        /// <summary>
        /// Notify observer about an event
        /// 
        /// Handles the event on a thread pool thread
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="args"></param>
        public override void Update(EventType eventType, EventArgs args)
        {
            // Type and args are bundled because the thread pool callback takes a single state
            // object.
            UpdateState updateState = new UpdateState(eventType, args);
            // Returns at once; handling happens later on a pool thread, so the remote caller is
            // not blocked and ordering between events is not guaranteed.
            ThreadPool.QueueUserWorkItem(Update, updateState);
        }

        class UpdateState
        {
            readonly EventType eventType;
            readonly EventArgs args;

            public UpdateState(EventType eventType, EventArgs args)
            {
                this.eventType = eventType;
                this.args = args;
            }

            public EventType EventType
            {
                get { return eventType; }
            }

            public EventArgs Args
            {
                get { return args; }
            }
        }

        /// <summary>
        /// Runs on a pool thread and reads the observers dictionary concurrently, so registrations
        /// should be complete before events arrive.
        /// </summary>
        void Update(Object state)
        {
            UpdateState updateState = state as UpdateState;
            if (updateState!=null)
            {
                IObserver obs;
                if (observers.TryGetValue(updateState.EventType, out obs))
                {
                    // An exception escaping a pool thread callback would end the process, so
                    // handler failures are only traced.
                    try
                    {
                        obs.HandleEvent(updateState.EventType, updateState.Args);
                    }
                    catch (Exception cannotHandleEvent)
                    {
                        Trace.WriteLine(string.Format("!> Cannot update client {0} : {1}", obs, cannotHandleEvent));
                    }
                }
                else
                {
                    // Events with no registered observer are traced and dropped rather than
                    // thrown.
                    Trace.WriteLine("!> Event not supported: " + updateState.EventType);
                }
            }
        }

        /// <summary>
        /// Ping the observer
        /// </summary>
        public override void Ping()
        {
        }
        /// <summary>
        /// Ping and test the observer client
        /// </summary>
        /// <param name="test"></param>
        public override void PingClient(int test, object args)
        {
        }

    }
}
